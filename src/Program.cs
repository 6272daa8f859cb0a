/*
 * Runs a command-line deployment: it parses the arguments and logs in to the manager with fixed
 * identity values and the user's password. It then enables developer mode, disables app security,
 * uploads the binary and creates an instance, in that order. The manager reports each step through
 * status and progress events. The handlers print these as one aligned console line per step. A
 * connecting flag is shared between the status handler and Main's error handling, and it decides
 * the exit code when something fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace pelvovo.DeployApp
{
    internal class Program
    {
        public static AppArguments arguments = new AppArguments();

        // set while the connection to the manager is being made
        private static bool connecting;
        
        static int Main(string[] args)
        {
            int exitCode = 0;
            Manager manager = new Manager(arguments);
            manager.OnStatusChanged += OnManagerStatusChanged;
            manager.OnUploadProgress += OnManagerUploadProgress;

            try
            {          
                // When Parse returns false, nothing is deployed and the exit code stays 0.
                if (arguments.Parse(args))
                {
                    // An ArgumentException from parsing or validation reaches the first catch,
                    // which prints the help text and returns 1.
                    arguments.ValideParams();

                    Console.WriteLine("File to upload  : " + arguments.AppBinary);
                    Console.WriteLine("App name        : " + arguments.AppName);
                    Console.WriteLine("Manager address : " + arguments.RemoteAddress);
                    if (arguments.VSMode)
                    {
                        Console.WriteLine("Visual Studio   : mode enabled");
                    }
                    Console.WriteLine("");

                    // fill static auth data
                    AuthStruct authStruct = new AuthStruct();
                    authStruct.App = "manager";
                    authStruct.SIP = "manager";
                    authStruct.DN = "tm";
                    authStruct.Domain = "manager";
                    authStruct.GUID = new Guid().ToString();
                    authStruct.Password = arguments.Password;

                    // connect with manager and log-in
                    manager.Connect(authStruct);
                    manager.EnableDeveloperMode();
                    manager.DisableAppSecurity();

                    // upload file
                    manager.Upload(arguments.AppBinary, arguments.AppName);

                    // create an instance of the app
                    manager.CreateInstance();
                }
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                arguments.WriteHelp();
                exitCode = 1;
            }
            catch (Exception ex)
            {
                // When there is an inner exception, only its message is printed and the outer
                // message is dropped.
                Console.Error.WriteLine(ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                // in Visual Studio mode, a manager that cannot be reached fails no build
                exitCode = (arguments.VSMode && connecting) ? 0 : 1;
            }
            // The exit code is 0 on success, when Parse returns false, and when a failure happens
            // in Visual Studio mode while connecting is still true.
            return exitCode;
        }
        static void OnManagerStatusChanged(object source, ManagerStatus status)
        {
            // Step labels are written without a newline and padded to one width, so the later
            // "done" or "failed" finishes the same line.
            switch (status)
            {
                case ManagerStatus.Connect:
                    Console.Write("Connecting to manager............................ ");
                    // The flag stays true until the next Done status, so any failure before that
                    // is treated as an unreachable manager.
                    connecting = true;
                    break;
                case ManagerStatus.Login:
                    Console.Write("Logging in to managers app interface............. ");
                    break;
                case ManagerStatus.EnableDevMode:
                    Console.Write("Switching manager to developer mode.............. ");
                    break;
                case ManagerStatus.DisableAppSecurity:
                    Console.Write("Disabling app security........................... ");
                    break;
                case ManagerStatus.UploadFile:
                    Console.Write("Uploading file................................... ");
                    break;
                case ManagerStatus.AddingInstance:
                    Console.Write("Creating app instance............................ ");
                    break;
                case ManagerStatus.Done:
                    Console.WriteLine("done");
                    connecting = false;
                    break;
                case ManagerStatus.Error:
                    Console.WriteLine("failed");
                    break;
            }
        }
        static void OnManagerUploadProgress(object source, int progress)
        {
            // Progress is printed only outside Visual Studio mode. The format "{0, 3}"
            // right-aligns each value to three characters, so 7 prints "  7%". The values have no
            // newline and follow the upload label on the same line.
            if (arguments.VSMode == false)
            {
                Console.Write(string.Format("{0, 3}%", progress));
            }
        }      
    }
}
