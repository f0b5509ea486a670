using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void LaunchedProgramRunsAndItsExitCodeIsReadAfterWait()
        {
            ProcessCF process = new ProcessCF();
            Assert.NotEqual(0, process.LaunchApp("/bin/sh", "-c \"exit 3\""));
            Assert.NotEqual(0, process.pi.hProcess);
            Assert.Equal(0, process.Wait(ProcessCF.INFINITE));
            Assert.Equal(3u, process.ExitCode());
            process.ReleaseHandles();
        }
    }
}
