/*
 * Starts the AppPlatform manager program once for a whole collection of tests and gives the tests
 * its port and folder. The constructor picks a port and a folder name, finds the manager's dll
 * through the build configuration of the tests, then blocks until the manager reports that it
 * listens; Dispose ends the process before removing the folder. Run and FreePort are static, so
 * test classes outside the collection use them as well.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace pelvovo.DeployApp.Tests
{
    //---------------------------------------------------------------------------------------
    // Starts the built AppPlatform manager stand-in on a free port of 127.0.0.1 with a
    // folder of its own, and ends it after the tests. The tool is run against it as a user
    // runs it: mono deploy-app.exe as a process.
    //---------------------------------------------------------------------------------------
    public class ManagerStandIn : IDisposable
    {
        public int Port;
        public string Dir;

        private Process manager;

        public ManagerStandIn()
        {
            Port = FreePort();
            // Only a name is made here; the manager creates the folder itself when it starts.
            Dir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

            // the tests run from tests/DeployApp.Tests/bin/CONFIGURATION/net48
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd( '/' );
            // BaseDirectory ends with a separator, which TrimEnd removes first; otherwise
            // GetDirectoryName would return the net48 folder itself. With .../bin/Debug/net48 the
            // parent is .../bin/Debug and its name gives Debug.
            string configuration = Path.GetFileName( Path.GetDirectoryName( baseDir ) );
            // Five steps up lead from net48 past Debug, bin, DeployApp.Tests and tests to the
            // root, so the dll is taken from the manager's build of the same configuration.
            string dll = Path.Combine( baseDir, "../../../../../stubs/AppPlatformManager/bin", configuration, "net10.0/AppPlatformManager.dll" );

            ManualResetEvent listening = new ManualResetEvent( false );
            manager = new Process();
            manager.StartInfo = new ProcessStartInfo( "dotnet", string.Format( "\"{0}\" --urls http://127.0.0.1:{1} --dir \"{2}\"", dll, Port, Dir ) );
            manager.StartInfo.UseShellExecute = false;
            manager.StartInfo.RedirectStandardOutput = true;
            manager.OutputDataReceived += ( sender, e ) =>
            {
                // The manager prints its listening line only after app.Start has bound the port,
                // so the tests cannot begin before connections are taken.
                if( e.Data != null && e.Data.Contains( "listening" ) )
                {
                    listening.Set();
                }
            };
            manager.Start();
            manager.BeginOutputReadLine();
            // If the line does not come within 30 seconds the fixture cannot be built, and xUnit
            // fails the tests of the collection.
            if( !listening.WaitOne( 30000 ) )
            {
                throw new Exception( "The AppPlatform manager stand-in did not start" );
            }
        }

        public void Dispose()
        {
            // Waiting for the exit before the delete means the manager has ended before its stored
            // uploads are removed.
            manager.Kill();
            manager.WaitForExit();
            Directory.Delete( Dir, true );
        }

        //------------------------------------------------------------------------
        // A port of 127.0.0.1 that nothing listens on
        //------------------------------------------------------------------------
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; the listener is stopped again at once,
            // so the port is free but held by no one, and a connect to it is refused.
            TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
            listener.Start();
            int port = ( (IPEndPoint) listener.LocalEndpoint ).Port;
            listener.Stop();
            return port;
        }

        //------------------------------------------------------------------------
        // Runs deploy-app with the given arguments and returns its exit code
        //------------------------------------------------------------------------
        public static int Run( string arguments, out string output, out string error )
        {
            Process tool = new Process();
            // The arguments are passed on as one string, so quotes in them, as in --appName="My
            // App", keep a value with spaces together.
            tool.StartInfo = new ProcessStartInfo( "mono", string.Format( "\"{0}\" {1}", Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "deploy-app.exe" ), arguments ) );
            tool.StartInfo.UseShellExecute = false;
            tool.StartInfo.RedirectStandardOutput = true;
            tool.StartInfo.RedirectStandardError = true;
            tool.Start();
            // Standard error is read in the background while standard output is read to its end,
            // so the tool cannot block on a full error pipe while this side waits for output.
            Task<string> errorRead = tool.StandardError.ReadToEndAsync();
            output = tool.StandardOutput.ReadToEnd();
            error = errorRead.Result;
            tool.WaitForExit();
            return tool.ExitCode;
        }
    }

    /// <summary>
    /// ICollectionFixture makes xUnit create one ManagerStandIn for all classes marked
    /// Collection("Manager") and dispose it after the last of them, and the tests of one collection
    /// do not run in parallel.
    /// </summary>
    [CollectionDefinition( "Manager" )]
    public class ManagerCollection : ICollectionFixture<ManagerStandIn>
    {
    }
}
