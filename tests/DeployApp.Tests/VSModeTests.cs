/*
 * Runs deploy-app in Visual Studio mode against the shared manager, where the address comes from
 * --remoteTarget instead of --remoteMachine. It checks a full deploy and how the exit code in this
 * mode differs from the normal mode when the manager cannot be reached or refuses the login.
 */
using System;
using System.IO;
using Xunit;

namespace pelvovo.DeployApp.Tests
{
    [Collection( "Manager" )]
    public class VSModeTests
    {
        private ManagerStandIn manager;

        public VSModeTests( ManagerStandIn manager )
        {
            this.manager = manager;
        }

        [Fact]
        public void VSMode_DeploysToTheAddressOfTheRemoteTarget()
        {
            string binary = DeployTests.WriteBinary( 5000 );
            string output, error;
            // Here the address between the semicolon and the first space also carries the
            // manager's port.
            int exitCode = ManagerStandIn.Run( string.Format( "--vsMode --remoteTarget=\"VS:1461048468;127.0.0.1:{0} (username=pi, port=22, authentication=Password)\" --appName=VSApp --appBinary=\"{1}\"", manager.Port, binary ), out output, out error );

            Assert.True( exitCode == 0, output + error );
            Assert.Contains( "Visual Studio   : mode enabled", output );
            // The NewLine right after the port shows that the address stops at the space, with
            // nothing of the parentheses after it.
            Assert.Contains( "Manager address : 127.0.0.1:" + manager.Port + Environment.NewLine, output );
            Assert.Contains( "Uploading file................................... done", output );
            // Unlike the normal mode, the upload line shows no percentages, only done.
            Assert.DoesNotContain( "%", output );
            Assert.Equal( File.ReadAllBytes( binary ), File.ReadAllBytes( Path.Combine( manager.Dir, "VSApp" ) ) );
        }

        [Fact]
        public void VSMode_FailsNoBuildOnlyForAManagerThatCannotBeReached()
        {
            string binary = DeployTests.WriteBinary( 100 );
            string offline = "127.0.0.1:" + ManagerStandIn.FreePort();
            string output, error;

            // An unreachable manager gives exit code 0 in this mode, though the step reads failed
            // and something is written to the error stream; the same address with --remoteMachine
            // gives 1.
            Assert.Equal( 0, ManagerStandIn.Run( string.Format( "--vsMode --remoteTarget=\"VS:1;{0} (username=pi)\" --appName=a --appBinary=\"{1}\"", offline, binary ), out output, out error ) );
            Assert.Contains( "Connecting to manager............................ failed", output );
            Assert.NotEqual( "", error );

            Assert.Equal( 1, ManagerStandIn.Run( string.Format( "--remoteMachine={0} --appName=a --appBinary=\"{1}\"", offline, binary ), out output, out error ) );

            // a refused login is reported in Visual Studio mode too
            Assert.Equal( 1, ManagerStandIn.Run( string.Format( "--vsMode --remoteTarget=\"VS:1;127.0.0.1:{0} (username=pi)\" --appName=a --appBinary=\"{1}\" --password=wrong", manager.Port, binary ), out output, out error ) );
        }
    }
}
