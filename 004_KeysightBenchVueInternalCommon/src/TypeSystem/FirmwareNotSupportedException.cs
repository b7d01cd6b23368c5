/*
 * Carries the details of an instrument whose firmware is below a required level. The error code
 * goes to the BenchVueException base, while the required minimum version, model number, address
 * and installed firmware version are stored once at construction and exposed through read-only
 * properties.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    public class FirmwareNotSupportedException : BenchVueException
    {
        private int _nErrorCode;
        private string _minFirmwareVersion;
        private string _instrModelNo;
        private string _instrAddress;
        private string _instrFirmwareVersion;

        /// <summary>
        /// Each string is kept exactly as passed, with no check or comparison of the versions, so
        /// null or empty values come back unchanged through the getters.
        /// </summary>
        public FirmwareNotSupportedException(int nErrorCode, string minFirmwareVersion, string instrModelNo, string instrAddress, string instrFirmwareVersion)
            :base(nErrorCode)
        {
            _nErrorCode = nErrorCode;
            _minFirmwareVersion = minFirmwareVersion;
            _instrModelNo = instrModelNo;
            _instrAddress = instrAddress;
            _instrFirmwareVersion = instrFirmwareVersion;
        }
        public string MinFirmwareVersion
        {
            get { return _minFirmwareVersion; }
        }
        public string InstrModelNo
        {
            get { return _instrModelNo; }
        }
        public string InstrAddress
        {
            get { return _instrAddress; }
        }
        public string InstrFirmwareVersion
        {
            get { return _instrFirmwareVersion; }
        }
    }
}
