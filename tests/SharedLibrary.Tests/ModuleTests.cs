using ModuleLibrary.DelegateBase;
using SharedInterfaces.ModuleInterfaces;
using Xunit;

namespace SharedLibrary.Tests
{
    /// <summary>
    /// Entry class found when this test assembly is loaded as the module "SharedLibrary.Tests".
    /// </summary>
    public class ModuleEntry : IRecordingModuleEntry
    {
    }

    /// <summary>
    /// Optional modules: a DLL in the working directory (during dotnet test, the test output
    /// folder) with a "&lt;moduleName&gt;.ModuleEntry" class.
    /// </summary>
    public class ModuleTests
    {
        private class RecordingModule : ModuleDelegateBase<IRecordingModuleEntry>
        {
            private readonly string name;

            public RecordingModule(string name)
            {
                this.name = name;
            }

            public override string moduleName
            {
                get { return name; }
            }
        }

        [Fact]
        public void MissingModuleIsDisabled()
        {
            RecordingModule module = new RecordingModule("NoSuchRecordingModule");
            Assert.False(module.ModuleEnabled());
            Assert.Null(module.GetModuleEntry());
        }

        [Fact]
        public void ModuleInWorkingDirectoryGivesItsEntry()
        {
            RecordingModule module = new RecordingModule("SharedLibrary.Tests");
            Assert.True(module.ModuleEnabled());
            Assert.NotNull(module.GetModuleEntry());
        }
    }
}
