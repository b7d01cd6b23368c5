/*
 * Holds the instrument source it is built with, keeping that same object, not a copy.
 */
namespace Agilent.CommandExpert.ScpiNet.AgInfiniiVision7000A_06_10_0001.Transport {
    using Agilent.CommandExpert.InstrumentAbstraction;
    
    
    public class TransportClass {
        
        private ISource _rh;
        
        public TransportClass(ISource rh) {
            this._rh = rh;
        }
    }
}
