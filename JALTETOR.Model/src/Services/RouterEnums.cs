/*
 * Router enums without explicit values, so the compiler numbers each member from 0 in declaration
 * order. Inserting a member renumbers every later one and changes any stored or cast integer.
 */
namespace JALTETOR.Model.Services
{
    public enum eAttributes
    {
        Id,
        Type,
        Icon,
    }
    /// <summary>
    /// Undefined is 5 here, and default(eElements) is Navigation.
    /// </summary>
    public enum eElements
    {
        Navigation,
        MainTask,
        SubTask,
        MetaTask,
        Task,
        Undefined,
        GoBackButtonContent,
        MyTools
    }
    /// <summary>
    /// Undefined is last at 14, so default(ePage) is AddDevicePage.
    /// </summary>
    public enum ePage
    {
        AddDevicePage,
        DashboardPage,
        DeviceInformationPage,
        DeviceOverviewPage,
        FactoryResetPage,
        FirmwareUpdatePage,
        IdentificationPage,
        LegalPage,
        LoginPage,
        NetworkSettingsPage,
        SoftwarePage,
        TransferAllPage,
        ViewerTaskPage,
        WizardStartPage,
        Undefined
    }
    /// <summary>
    /// MainTasks 4, SubTasks 33 and MetaTasks 43 sit among ordinary task ids and share their
    /// numbering.
    /// </summary>
    public enum eTaskId
    {
        DeviceOverview,
        AddDevice,
        Login,
        Dashboard,
        MainTasks,
        SetUp,
        SetUpSubline1,
        DeviceInformation,
        AdjustCamera,
        Show3DData,
        SetUpSubline2,
        SelectJob,
        SetTrigger,
        SetViewport,
        ImproveData,
        CheckResults,
        Measurement,
        Filter,
        OutputFormat,
        Monitor,
        Summary,
        MonitorApplication,
        ImproveQuality,
        ImprovePerformance,
        Maintain,
        MaintainSubline1,
        Diagnosis,
        Report,
        Developer,
        MaintainSubline2,
        Identification,
        FirmwareUpdate,
        FactoryReset,
        SubTasks,
        ExploreDevice,
        TransferConfiguration,
        TransferJobs,
        TransferAll,
        DuplicateDevice,
        CompareConfiguration,
        CheckConnectivity,
        Availability,
        NetworkSettings,
        MetaTasks,
        Help,
        Support,
        FAQs,
        About,
        Software,
        Documentation,
        Legal,
        WizardStart,
        SetupCamera,
        SplashPage,
        Viewer,
        /// <summary>
        /// Undefined is 55, placed between Viewer and Raw rather than at 0.
        /// </summary>
        Undefined,
        Raw,
        Counting,
        Fractions,
        Volume,
        Cleaning,
        MeasurementFull,
        Oxidation
    }
}
