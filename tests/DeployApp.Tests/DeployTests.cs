using System;
using System.IO;
using Xunit;

namespace pelvovo.DeployApp.Tests
{
    [Collection( "Manager" )]
    public class DeployTests
    {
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
                Assert.Matches( "Uploading file\\.+ .*%done", output );
                Assert.Contains( "Creating app instance............................ done", output );
                Assert.Equal( File.ReadAllBytes( binary ), File.ReadAllBytes( Path.Combine( manager.Dir, "My_App" ) ) );
            }
        }

        [Fact]
        public void Deploy_WithWrongPassword_IsUnauthorized()
        {
            string output, error;
            int exitCode = ManagerStandIn.Run( string.Format( "--remoteMachine=127.0.0.1:{0} --appName=Refused --appBinary=\"{1}\" --password=wrong", manager.Port, WriteBinary( 100 ) ), out output, out error );

            Assert.Equal( 1, exitCode );
            Assert.Contains( "Logging in to managers app interface............. failed", output );
            Assert.Contains( "unauthorized", error );
            Assert.False( File.Exists( Path.Combine( manager.Dir, "Refused" ) ) );
        }

        [Fact]
        public void Connect_CallsKeepAliveWhileWaiting()
        {
            AppArguments arguments = new AppArguments();
            arguments.RemoteAddress = "127.0.0.1:" + manager.Port;
            AuthStruct authStruct = new AuthStruct();
            authStruct.App = "manager";
            authStruct.Password = "pwd";

            int keepAlives = 0;
            Manager caller = new Manager( arguments );
            caller.OnKeepAlive += source => keepAlives++;
            caller.Connect( authStruct );

            Assert.True( keepAlives > 0 );
        }
    }
}
