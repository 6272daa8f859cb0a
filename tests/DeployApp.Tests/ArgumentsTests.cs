/*
 * Checks deploy-app's argument handling in two ways: by running the tool as a process through
 * ManagerStandIn.Run and reading its exit code and streams, and by calling AppArguments.Parse and
 * ValideParams directly. Neither way needs the manager process, so the class joins no fixture
 * collection.
 */
using System;
using System.IO;
using Xunit;

namespace pelvovo.DeployApp.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void Help_PrintsTheDetailedHelp()
        {
            string output, error;
            int exitCode = ManagerStandIn.Run( "--help", out output, out error );

            Assert.Equal( 0, exitCode );
            Assert.Contains( "This tool deploys an app on the pelvovo AppPlatform.", output );
            Assert.Contains( "Usage: deploy-app <argument list>", output );
        }

        [Fact]
        public void UnknownArgument_EndsWithTheMessageAndTheUsage()
        {
            string output, error;
            // --verbose is not a known argument, so the run must end with exit code 1, name the
            // argument on the error stream and show only the short usage, without the detailed
            // help text.
            int exitCode = ManagerStandIn.Run( "--appName=a --verbose", out output, out error );

            Assert.Equal( 1, exitCode );
            Assert.Contains( "Unkown argument --verbose", error );
            Assert.Contains( "Usage: deploy-app <argument list>", output );
            Assert.DoesNotContain( "This tool deploys an app", output );
        }

        //------------------------------------------------------------------------
        // Parses the given arguments and returns the message that ValideParams
        // refuses them with
        //------------------------------------------------------------------------
        private static string Refusal( params string[] args )
        {
            AppArguments arguments = new AppArguments();
            Assert.True( arguments.Parse( args ) );
            // The exception type is written out in full because, with using System, a bare
            // ArgumentException would mean System.ArgumentException. Parse must accept the
            // arguments first, so each refusal comes from ValideParams alone.
            return Assert.Throws<pelvovo.DeployApp.ArgumentException>( () => arguments.ValideParams() ).Message;
        }

        [Fact]
        public void ValideParams_RefusesMissingOrInvalidValues()
        {
            // GetTempFileName creates an empty file, so this binary exists, and the name with
            // .missing appended is never created.
            string binary = Path.GetTempFileName();
            string missing = binary + ".missing";

            Assert.Contains( "no valid appName", Refusal( "--noBanner", "--remoteMachine=127.0.0.1", "--appBinary=" + binary ) );
            Assert.Contains( "does not exist", Refusal( "--noBanner", "--remoteMachine=127.0.0.1", "--appName=a", "--appBinary=" + missing ) );
            Assert.Contains( "no remote address", Refusal( "--noBanner", "--appName=a", "--appBinary=" + binary ) );
            // A time-out of 999 ms lies below the 1000 named in the message.
            Assert.Contains( "at least than 1000", Refusal( "--noBanner", "--remoteMachine=127.0.0.1", "--appName=a", "--appBinary=" + binary, "--timeOut=999" ) );
            Assert.Contains( "empty password", Refusal( "--noBanner", "--remoteMachine=127.0.0.1", "--appName=a", "--appBinary=" + binary, "--password=" ) );
        }

        [Fact]
        public void VSMode_TakesTheAddressBetweenTheSemicolonAndTheSpace()
        {
            string binary = Path.GetTempFileName();
            AppArguments arguments = new AppArguments();
            arguments.Parse( new string[] { "--noBanner", "--vsMode", "--appName=a", "--appBinary=" + binary, "--remoteTarget=VS:1461048468;127.0.0.1 (username=pi, port=22, authentication=Password)" } );
            arguments.ValideParams();
            Assert.Equal( "127.0.0.1", arguments.RemoteAddress );

            Assert.Contains( "cannot be parsed", Refusal( "--noBanner", "--vsMode", "--appName=a", "--appBinary=" + binary, "--remoteTarget=VS:1461048468" ) );
            // With no semicolon, or with a space right after it, there is no address between the
            // two, and ValideParams must refuse the target.
            Assert.Contains( "cannot be parsed", Refusal( "--noBanner", "--vsMode", "--appName=a", "--appBinary=" + binary, "--remoteTarget=VS:1461048468; (username=pi)" ) );
        }
    }
}
