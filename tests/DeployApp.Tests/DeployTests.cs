/*
 * Runs deploy-app and its Manager class against the one manager process that the Manager
 * collection shares. The whole-tool tests check the printed steps, the exit code and the bytes
 * stored in the manager's folder under the app name, with its space turned into an underscore. The
 * Manager tests call Connect and EnableDeveloperMode directly and watch the OnKeepAlive and
 * OnStatusChanged events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace pelvovo.DeployApp.Tests
{
    [Collection( "Manager" )]
    public class DeployTests
    {
        /// <summary>
        /// Given by xUnit through the collection fixture, so the port and folder are the same for
        /// every test of the collection.
        /// </summary>
        private ManagerStandIn manager;

        public DeployTests( ManagerStandIn manager )
        {
            this.manager = manager;
        }

        //------------------------------------------------------------------------
        // A temporary file holding the given number of random bytes
        //------------------------------------------------------------------------
        public static string WriteBinary( int size )
        {
            byte[] bytes = new byte[size];
            new Random().NextBytes( bytes );
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes( fileName, bytes );
            return fileName;
        }

        [Fact]
        public void Deploy_UploadsTheBinary_AndAgainReplacesIt()
        {
            // The second, smaller binary goes to the same app name; the manager opens the stored
            // file with File.Create, so the 7000-byte comparison passes only if the earlier 20000
            // bytes were replaced rather than left as a tail. The manager keeps instance names for
            // its whole life, so the second AddInstance gets its instance-exists error, and the
            // run must still end with 0 and report the step as done.
            foreach( int size in new int[] { 20000, 7000 } )
            {
                string binary = WriteBinary( size );
                string output, error;
                int exitCode = ManagerStandIn.Run( string.Format( "--remoteMachine=127.0.0.1:{0} --appName=\"My App\" --appBinary=\"{1}\"", manager.Port, binary ), out output, out error );

                Assert.True( exitCode == 0, output + error );
                Assert.Contains( "Connecting to manager............................ done", output );
                Assert.Contains( "Logging in to managers app interface............. done", output );
                Assert.Contains( "Switching manager to developer mode.............. done", output );
                Assert.Contains( "Disabling app security........................... done", output );
                // In this mode the upload line shows percentages, so only its dots and the final
                // %done are matched.
                Assert.Matches( "Uploading file\\.+ .*%done", output );
                Assert.Contains( "Creating app instance............................ done", output );
                Assert.Equal( File.ReadAllBytes( binary ), File.ReadAllBytes( Path.Combine( manager.Dir, "My_App" ) ) );
            }
        }

        [Fact]
        public void Deploy_WithWrongPassword_IsUnauthorized()
        {
            string output, error;
            // The manager was started without --password and so expects pwd; the digest made with
            // wrong does not match, and AppLogin is answered with ok false.
            int exitCode = ManagerStandIn.Run( string.Format( "--remoteMachine=127.0.0.1:{0} --appName=Refused --appBinary=\"{1}\" --password=wrong", manager.Port, WriteBinary( 100 ) ), out output, out error );

            Assert.Equal( 1, exitCode );
            Assert.Contains( "Logging in to managers app interface............. failed", output );
            Assert.Contains( "unauthorized", error );
            // The refused login must end the run before any upload, so no file named Refused may
            // appear in the manager's folder.
            Assert.False( File.Exists( Path.Combine( manager.Dir, "Refused" ) ) );
        }

        //------------------------------------------------------------------------
        // The login data the stand-in accepts
        //------------------------------------------------------------------------
        private static AuthStruct Auth()
        {
            AuthStruct authStruct = new AuthStruct();
            // pwd is the manager's default password, as ManagerStandIn passes none to it.
            authStruct.App = "manager";
            authStruct.Password = "pwd";
            return authStruct;
        }

        [Fact]
        public void Connect_CallsKeepAliveWhileWaiting_AndFailsWithTheConnection()
        {
            AppArguments arguments = new AppArguments();
            arguments.RemoteAddress = "127.0.0.1:" + manager.Port;

            int keepAlives = 0;
            Manager caller = new Manager( arguments );
            caller.OnKeepAlive += source => keepAlives++;
            caller.Connect( Auth() );

            Assert.True( keepAlives > 0 );

            // a manager that cannot be reached fails the connect step itself
            List<ManagerStatus> statuses = new List<ManagerStatus>();
            // The same arguments object is given a port that nothing listens on, and the status
            // handler is added only now, so the first, successful Connect leaves nothing in the
            // list and the failed one must report exactly Connect and then Error.
            arguments.RemoteAddress = "127.0.0.1:" + ManagerStandIn.FreePort();
            caller.OnStatusChanged += ( source, status ) => statuses.Add( status );
            Assert.ThrowsAny<Exception>( () => caller.Connect( Auth() ) );
            Assert.Equal( "Connect Error", string.Join( " ", statuses ) );
        }

        [Fact]
        public void Steps_EachHaveTheWholeTimeOut()
        {
            AppArguments arguments = new AppArguments();
            arguments.RemoteAddress = "127.0.0.1:" + manager.Port;
            // With a 2000 ms time-out, the 3000 ms pause means a single deadline counted from
            // Connect would already have passed; EnableDeveloperMode returning without an
            // exception shows that each step gets its own time-out.
            arguments.TimeOutMS = 2000;

            Manager caller = new Manager( arguments );
            caller.Connect( Auth() );
            // longer than the time-out, as a slow upload takes
            Thread.Sleep( 3000 );
            caller.EnableDeveloperMode();
        }
    }
}
