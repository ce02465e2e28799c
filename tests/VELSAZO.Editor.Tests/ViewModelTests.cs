/*
 * Tests the export and login view models without showing windows: export options that depend on
 * each other, validation on OK, the phone-number check for sending a code, and what login does
 * with no code or with an unreachable server. The attribute below makes every test in the assembly
 * run one at a time.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.ViewModels;
using Xunit;

// Config, UserConfig, the stored files and ActionStack are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELSAZO.Editor.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void QualitySetsTheVideoBitrate()
        {
            var vm = new ExportViewModel();
            vm.Quality.Value = VideoQuality.High;
            Assert.Equal(6000, vm.VideoBitrate.Value);
            vm.Quality.Value = VideoQuality.Fast;
            Assert.Equal(8000, vm.VideoBitrate.Value);
        }

        [Fact]
        public void AudioTypeSwapsTheLowestBitrate()
        {
            var vm = new ExportViewModel();
            Assert.Equal(16, vm.ViewAudioBitrate.First());
            vm.AuType.Value = AudioType.WMA;
            // Setting WMA a second time must not swap the lowest bitrate again: the list stays 24,
            // 48 and does not go back to 16.
            vm.AuType.Value = AudioType.WMA;
            Assert.Equal(new[] { 24, 48 }, vm.ViewAudioBitrate.Take(2));
            Assert.DoesNotContain(16, vm.ViewAudioBitrate);
            vm.AuType.Value = AudioType.MP3;
            Assert.Equal(new[] { 16, 48 }, vm.ViewAudioBitrate.Take(2));
            Assert.DoesNotContain(24, vm.ViewAudioBitrate);
        }

        [Fact]
        public void AudioOnlyTurnsVideoOptionsOff()
        {
            var vm = new ExportViewModel();
            vm.ExportType.Value = "仅导出音频";
            Assert.False(vm.IsVideo.Value);
            vm.ExportType.Value = "FLV";
            Assert.True(vm.IsVideo.Value);
        }

        [Fact]
        public void OkWithoutANameShowsTheErrorAndStaysOpen()
        {
            var vm = new ExportViewModel();
            vm.SavePath.Value = "/tmp";
            // With no name set, OK leaves DialogResult null, so the dialog stays open, and
            // SaveName carries the required-field error.
            vm.OKCommand.Execute();
            Assert.Null(vm.DialogResult);
            Assert.Contains("必填", vm.SaveName.GetErrors(null).Cast<string>());
        }

        [Fact]
        public void SendCodeFollowsThePhoneNumbersForm()
        {
            var vm = new LoginViewModel();
            // Ten digits starting with 2 are rejected; eleven digits starting with 1 are accepted.
            vm.TelNum.Value = "2380013800";
            Assert.False(vm.CanGetCode.Value);
            Assert.False(vm.GetCodeCommand.CanExecute());
            vm.TelNum.Value = "13800138000";
            Assert.True(vm.CanGetCode.Value);
            Assert.True(vm.GetCodeCommand.CanExecute());
        }

        [Fact]
        public async Task LoginWithoutACodeSendsNothing()
        {
            // A raw TCP listener that never accepts connections: if LoginAsync sent any request, a
            // connection would be pending.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var loginUrl = Config.Instance.LoginUrl;
            Config.Instance.LoginUrl = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            try
            {
                var vm = new LoginViewModel();
                vm.TelNum.Value = "13800138000";
                await vm.LoginAsync();
                // The delay gives any request that was started time to reach the listener before
                // Pending is checked.
                await Task.Delay(200);
                Assert.True(vm.Code.HasErrors);
                Assert.False(listener.Pending());
            }
            finally
            {
                Config.Instance.LoginUrl = loginUrl;
                listener.Stop();
            }
        }

        [Fact]
        public async Task SendCodeIsEnabledAgainWhenTheRequestFails()
        {
            var loginUrl = Config.Instance.LoginUrl;
            // With no listener on a free port the code request fails, and the send-code button
            // must come back enabled.
            Config.Instance.LoginUrl = $"http://localhost:{SignInTests.FreePort()}/";
            try
            {
                var vm = new LoginViewModel();
                vm.TelNum.Value = "13800138000";
                await vm.GetCodeAsync();
                Assert.True(vm.CanGetCode.Value);
            }
            finally
            {
                Config.Instance.LoginUrl = loginUrl;
            }
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData(0, false)]
        [InlineData(30, true)]
        public void VipOnlyWithDaysLeft(int? packDay, bool isVip)
        {
            // PackDay null and 0 give false; 30 gives true.
            Assert.Equal(isVip, new LoginInfo { PackDay = packDay }.IsVip);
        }
    }
}
