namespace SharedInterfaces.ModuleInterfaces
{
    /// <summary>
    /// Entry class of the optional recording module, loaded through ModuleDelegateBase.
    /// </summary>
    public interface IRecordingModuleEntry
    {
    }
}
