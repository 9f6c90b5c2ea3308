namespace IXVEVO.SupportAssistant.Common.Storage
{
    public enum StorageFileType
    {
        General
    }

    /// <summary>
    /// A root folder of the program's files. General is the program's own folder.
    /// </summary>
    public sealed class AppFile
    {
        public string Path { get; private set; }

        public static AppFile GetRootFolderByType(StorageFileType type)
        {
            return new AppFile { Path = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') };
        }
    }
}
