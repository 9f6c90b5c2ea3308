namespace TelteVel.Models
{
    public enum EasyFixType
    {
        AudioPlayerDiagnostic,
        AudioRecorderDiagnostic
    }

    /// <summary>The lowest Windows version a troubleshooter runs on, compared as a number.</summary>
    public enum SupportedWindowsVersion : uint
    {
        Windows7 = 7
    }

    /// <summary>The lowest Windows build a troubleshooter runs on, compared as a number.</summary>
    public enum WindowsSpecificBuildRequired : uint
    {
        NotRequired = 0
    }

    /// <summary>Core Audio's data flow of an endpoint.</summary>
    public enum EDataFlow
    {
        eRender = 0,
        eCapture = 1
    }

    /// <summary>Core Audio's role of a default endpoint.</summary>
    public enum ERole
    {
        eConsole = 0,
        eMultimedia = 1,
        eCommunications = 2
    }

    internal interface IEasyFixCab
    {
        EasyFixType                  Type                       { get; }
        SupportedWindowsVersion      GetSupportedWindowsVersion { get; }
        WindowsSpecificBuildRequired GetSupportedWindowsBuild   { get; }
        string                       WindowsVersionErrorMessage { get; }

        bool Run();
        EasyFixResultReport GetResults();
    }
}
