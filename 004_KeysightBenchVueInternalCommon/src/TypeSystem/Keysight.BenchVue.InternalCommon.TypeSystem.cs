/*
 * Declares shared status types: a two-way byte order choice, two callback signatures for status
 * changes and data stream errors, and enumAppStatus, a list of application, acquisition and
 * hardware states. The status values are numbered implicitly in declaration order, with one
 * explicit value pinning the run that follows eNone.
 */
namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    using Keysight.BenchVue.Common.TypeSystem;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Keysight.BenchVue.Common;
    using System.ComponentModel;
    using Keysight.CommunicationsFabric;

    /// <summary>
    /// NORM is 0, so an unset ByteOrder field reads as NORM; Description carries the short code and
    /// GUIText a readable label.
    /// </summary>
    public enum ByteOrder
    {
        [GUIText("Normal"), Description("NORM")]
        NORM,
        [GUIText("Swapped"), Description("SWAP")]
        SWAP,
    }

    public delegate void delegateAppStatusChange(object sender, AppEventArg appEventArg);
    /// <summary>
    /// Unlike the status delegate, this one carries no sender, so a handler learns the source only
    /// from the exception.
    /// </summary>
    public delegate void delegateDataStreamErrorRaised(BenchVueException oExp);

    public enum enumAppStatus
    {
        /// <summary>
        /// Counting starts here at 0 and rises by one per member, so eHWReConnectionFailed ends at
        /// 62.
        /// </summary>
        eSettingChanged,
        eDigitizerStarted,
        eDigitizerPaused,
        eDataLoggingStarted,
        eDataLoggingPaused,
        eMemUploadStarted,
        eMemUploadPaused,
        eWaiting4Trigger,
        eTriggerRaised,
        eHWDisconneted,
        eHWConnectionResumed,
        eInstrDataUploadStart,
        eInstrDataUploadStatus,
        eInstrDataUploadCancelled,
        eInstrDataUploadEnds,
        eWaiting4StartTime,
        eWaiting4StartTimeEnd,
        eMeaurementStartOnHW,
        eMeaurementEndOnHW,
        eAppLoaded,
        eAppClosing,
        eDataLogSave,
        eNotification,
        eAcquitionAborted,
        eDataFileAssigned,
        eDeviceReset,
        eAppPopIn,
        eAppPopOut,
        eAppDataClear,
        eShellMinimized,
        eShellMaximized,
        eMeaurementApproximation,
        eDataSerializationStart,
        eDataSerializationEnd,
        eDataRefreshStart,
        eDataRefreshEnd,
        eAppScreenSizeModeChange,
        eAppStateLoaded,
        eAppBenchIndexChanged,
        eCapturedDataStarted,
        eScreenCapturedDataStarted,
        eScreenCapturedDataChanged,
        eCapturedDataDone,
        eTraceCapturedDataChanged,
        eAppModeChanged,
        eHWConnectionDroppedForFrontPanelAccess,
        eWaveformEditing,
        eAppSizeModeChanged,
        eHWFeatureNotSupported,
        eAppDroppedChannelChange,
        eHWSyncStarted,
        eHWSynced,
        eOperationComplete,
        eReadInstrumentStateStarted,
        eReadInstrumentStateEnded,
        eHWAborted,
        eBenchStartIgnored,
        eHWConnectionPaused,
        eArbPreviewGenerationStarted,
        eArbPreviewGenerationCompleted,
        eDragDropStarted,
        eDragDropCompleted,
        eHWReConnectionFailed,
        /// <summary>
        /// The explicit -1 keeps eNone apart from every status.
        /// </summary>
        eNone = -1,
        /// <summary>
        /// This member is pinned to 63, one past eHWReConnectionFailed, so counting resumes after
        /// eNone's -1: eMemUploadSendData2Graphics is 64 and eDigiWaiting4Trigger is 77. A member
        /// inserted above eNone would push eHWReConnectionFailed to 63 and give two names the same
        /// value.
        /// </summary>
        HardwareConnectionLost = 63,
        eMemUploadSendData2Graphics,
        eDataLoggingDataRefreshStart,
        eMobileStarting,
        eMobileStopped,
        eDeviceRefreshStarting,
        eDeviceRefreshFinished,
        eDeviceClearStarting,
        eDeviceClearFinished,
        eDataLogSplitted,
        eTriggerSourceChanged,
        eSetSourceValues,
        eAcquitionProgress,
        eDigiTriggerRaised,
        eDigiWaiting4Trigger,
    }
}
