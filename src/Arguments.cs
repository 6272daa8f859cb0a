/*
 * Collects the deployment tool's command-line settings. Parse splits each --key=value argument
 * into private fields and prints the banner or help. ValideParams then checks the collected
 * values, turns the timeout text into a number and, with --vsMode, cuts the bare address out of
 * the raw remote target. Callers need Parse first and ValideParams second, because only
 * ValideParams does those conversions. Both steps report bad input by throwing the
 * ArgumentException declared here, and the public properties hand the results to Manager, which
 * reads the remote address, app name, domain and timeout.
 */
using System;
using System.Net.WebSockets;
using System.IO;
using System.Web.Script.Serialization;

namespace pelvovo.DeployApp
{
    /// <summary>
    /// Inside this namespace an unqualified ArgumentException resolves to this class rather than
    /// System.ArgumentException. It derives straight from Exception, so a handler for the system
    /// type does not catch the errors thrown by Parse and ValideParams.
    /// </summary>
    public class ArgumentException : Exception
    {
        public ArgumentException( string message ) : base( message )
        {

        }
    }

    /// <summary>
    /// Fields start at their defaults, such as a 60000 ms timeout and empty app name, binary and
    /// remote address. Only arguments found by Parse overwrite them, and an argument given twice
    /// keeps its last value.
    /// </summary>
    public class AppArguments
    {
        /// <summary>
        /// True only after Parse met --help; by then Parse has already printed the banner and full
        /// help and returned false.
        /// </summary>
        public bool ShowHelp
        {
            get { return showHelp; }
            set { }
        }

        /// <summary>
        /// When true, ValideParams treats RemoteAddress as a raw target string and replaces it with
        /// the part between the first ';' and the following space.
        /// </summary>
        public bool VSMode
        {
            get { return vsMode; }
            set { vsMode = value; }
        }

        public string RemoteAddress
        {
            get { return remoteAddress; }
            set { remoteAddress = value; }
        }

        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }

        public string AppBinary
        {
            get { return appBinary; }
            set { appBinary = value; }
        }

        public string AppDomain
        {
            get { return appDomain; }
            set { appDomain = value; }
        }

        /// <summary>
        /// Manager builds a new cancellation timeout from this value for every connect, send and
        /// receive. It stays 60000 unless ValideParams accepts a --timeOut value of at least 1000.
        /// </summary>
        public int TimeOutMS
        {
            get { return timeOutMS; }
            set { timeOutMS = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private const string APP_VERSION = "1.0";

        private string remoteAddress = "";
        private string appName = "";
        private string appBinary = "";
        private string appDomain = "example.com";
        /// <summary>
        /// Raw --timeOut text, kept unconverted until ValideParams, so Parse itself does no number
        /// parsing.
        /// </summary>
        private string timeOutMSStr = "";
        private string password = "pwd";

        private int timeOutMS = 60000;

        private bool showHelp;
        /// <summary>
        /// Set only by --help; it makes WriteHelp print the long description before the usage list.
        /// </summary>
        private bool showDetailedHelp;
        private bool vsMode;

        public AppArguments()
        {
        }

        /// <summary>
        /// Returns false only when --help is met, after the banner and help are printed, so the
        /// caller can stop; arguments after --help are not looked at. Otherwise every argument must
        /// be a known key or an ArgumentException is thrown. Without --noBanner, the banner is
        /// printed once all arguments are read.
        /// </summary>
        public bool Parse( string[] args )
        {
            bool showBanner = true;

            foreach( string arg in args )
            {
                string key = "";
                string value = "";
                // Splits at the first '=', so a value containing more '=' signs keeps them. An
                // argument without '=' is all key and gets an empty value.
                int lastIndex = arg.IndexOf( '=' );
                if( lastIndex == -1 )
                {
                    lastIndex = arg.Length;
                }
                else
                {
                    // Strips spaces and double quotes from both ends of the value. For example
                    // --appName="My App" yields My App here, and the --appName case below turns it
                    // into My_App.
                    char[] trim = new char[2] { ' ', '"' };
                    int valueLength = arg.Length - lastIndex - 1;
                    // With key= and nothing after it, value stays empty, which ValideParams later
                    // rejects for the required settings.
                    if( valueLength > 0 )
                    {
                        value = arg.Substring( lastIndex + 1, valueLength ).Trim( trim );
                    }
                }

                // Keys are compared exactly and case-sensitively, so --AppName=x or --appName =x
                // fall to the default case.
                key = arg.Substring( 0, lastIndex );

                switch( key )
                {
                    case "--help":
                        showHelp = true;
                        showDetailedHelp = true;
                        WriteBanner();
                        WriteHelp();
                        return false;
                    case "--noBanner":
                        showBanner = false;
                        break;
                    // Both spellings set the same field; in VS mode the value is expected in the
                    // raw form that ParseVSRemoteTarget cuts down.
                    case "--remoteMachine":
                    case "--remoteTarget":
                        remoteAddress = value;
                        break;
                    case "--appName":
                        // Spaces become underscores, e.g. My App becomes My_App; CreateInstance
                        // sends this name to the manager.
                        appName = value.Replace( ' ' , '_');
                        break;
                    case "--appBinary":
                        appBinary = value;
                        break;
                    case "--appDomain":
                        appDomain = value;
                        break;
                    case "--vsMode":
                        vsMode = true;
                        break;
                    case "--timeOut":
                        timeOutMSStr = value;
                        break;
                    case "--password":
                        password = value;
                        break;
                    // Any unknown key aborts parsing, including a misspelling or a value given
                    // without its --key= prefix. The banner has not been printed yet at that
                    // point.
                    default:
                        throw new ArgumentException( "Unkown argument " + arg + Environment.NewLine );
                }
            }

            // Printed only after the loop so that --noBanner takes effect in any position.
            if( showBanner )
            {
                WriteBanner();
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws, so each run reports one
        /// problem. It also changes state: in VS mode remoteAddress is replaced by the extracted
        /// address, and a valid --timeOut replaces timeOutMS. The method should therefore run once
        /// per Parse, since a second call would try to cut an address that was already cut.
        /// </summary>
        public void ValideParams()
        {
            if( string.IsNullOrEmpty( appName ) )
            {
                throw new ArgumentException( "Argument error: no valid appName given." );
            }

            if( string.IsNullOrEmpty( appBinary ) )
            {
                throw new ArgumentException( "Argument error: no appBinary given." );
            }

            // File.Exists resolves a relative path against the current working directory and
            // returns false for a directory.
            if( !File.Exists( appBinary ) )
            {
                throw new ArgumentException( "Argument error: the given appBinary " + appBinary + " does not exist." );
            }

            if( string.IsNullOrEmpty( remoteAddress ) )
            {
                throw new ArgumentException( "Argument error: no remote address given." );
            }
            // Runs after the empty check, so ParseVSRemoteTarget always gets a non-empty string.
            if( vsMode )
            {
                if( !ParseVSRemoteTarget() )
                {
                    throw new ArgumentException( "Argument error: given RemoteTarget value from Visual Studio cannot be parsed." );
                }
            }

            if( string.IsNullOrEmpty( remoteAddress ) )
            {
                throw new ArgumentException( "Argument error: no RemoteTarget given." );
            }

            if( !string.IsNullOrEmpty( timeOutMSStr ) )
            {
                // int.Parse throws FormatException or OverflowException for text that is not a
                // 32-bit integer, e.g. 5s; these are not this file's ArgumentException.
                int value = int.Parse( timeOutMSStr );
                // For example 500 is rejected, while 1000 itself is accepted.
                if( value < 1000 )
                {
                    throw new ArgumentException( "Argument error: the given value for --timeOut must but be at least than 1000" );
                }
                timeOutMS = value;
            }

            if( string.IsNullOrEmpty( password ) )
            {
                throw new ArgumentException( "Error - an empty password is not valid" );
            }

            if( string.IsNullOrEmpty( appDomain ) )
            {
                throw new ArgumentException( "Error - no appDomain given." );
            }
        }

        /// <summary>
        /// Called by Parse either for --help or once after all arguments are read.
        /// </summary>
        protected void WriteBanner()
        {
            Console.WriteLine( "App deployment tool for pelvovo AppPlatform - v" + APP_VERSION );
            Console.WriteLine( "Copyright (c) 2018 pelvovo AG" );
            Console.WriteLine( "All rights reserved" );
            Console.WriteLine();
        }

        /// <summary>
        /// Prints the usage list, prefixed by the long description only if Parse has seen --help; a
        /// caller using WriteHelp directly gets just the list.
        /// </summary>
        public void WriteHelp()
        {
            Console.WriteLine("");

            if( showDetailedHelp )
            {
                Console.WriteLine( "This tool deploys an app on the pelvovo AppPlatform. The following steps will be done:" );
                Console.WriteLine( "  - Enabling developer mode on the remote machine" );
                Console.WriteLine( "  - Copying the file to the remote machine" );
                Console.WriteLine( "  - Creating a service for the app" );
                Console.WriteLine( "  - Create an ínstance for that service" );
                Console.WriteLine( "  - Create the database to use" );
                Console.WriteLine( "" );
                Console.WriteLine( "If the everything already exists, only the binary will be updated. If evverything is fine, the" );
                Console.WriteLine( "tool will terminate with 0, else with 1" );
                Console.WriteLine( "" );
                Console.WriteLine( "When executring from a post-build event of Visual Studio 2017 or newer, the argument --vsMode" );
                Console.WriteLine( "should be set to enable Visual Studio mode. This will enable two things:" );
                Console.WriteLine( "  1. The $(RemoteTarget) macro from Visual Studio can be used, because the IP address will be" );
                Console.WriteLine( "     extracted from the value of the macro. Hoewever, VS: must be set before and the whole part" );
                Console.WriteLine( "     must be surrounded by quotations marks. Simply set the remoteTarget parameter in the" );
                Console.WriteLine( "     Visual Studio settings where excuting dev-aopp to --remoteTarget=\"VS:$(RemoteTarget)\"" );
                Console.WriteLine( "  2. If the connection to the manager of the AppPlatform failed (e. G. the remote target is offline)" );
                Console.WriteLine( "     the tool won't report an error. This is for Visual Studio won't report a build error." );
                Console.WriteLine( "" );
            }

            Console.WriteLine( "Usage: deploy-app <argument list>");
            Console.WriteLine( "" );
            Console.WriteLine( "Arguments:" );
            Console.WriteLine( "  --help                         Show detailed help with description." );
            Console.WriteLine( "  --remoteMachine=REMOTE_ADDR    The name or IP address of the remote machine. " );
            Console.WriteLine( "  --appName=APP_NAME             The name of the app. This will be the file name of the binary" );
            Console.WriteLine( "                                 on the remote machine as well as the name of the service the" );
            Console.WriteLine( "                                 manager will create." );
            Console.WriteLine( "  --appBinary=BINARY_FILE        The binary to upload including the path. If the path holds spaces," );
            Console.WriteLine( "                                 the BINARY_FILE should be surrounded by quotation marks." );
            Console.WriteLine( "  --appDomain=DOMAIN             The domain for the app." );
            Console.WriteLine( "  --timeOut=TIME_OUT_IN_MS       The timeout value in ms for the communication with the remote machine" );
            Console.WriteLine( "                                 (default is 10000)." );
            Console.WriteLine( "  --noBanner                     Will suppress the copyright banner." );
            Console.WriteLine( "  --vsMode                       The tool had been called from Visual Studo. (User --help for more details)." );
            Console.WriteLine( "" );
        }

        /// <summary>
        /// Keeps only the text between the first ';' and the next space after it, e.g. VS:x;host1 y
        /// becomes host1. It returns false and leaves remoteAddress unchanged when there is no ';',
        /// ';' is the last character, no space follows, or a space follows at once.
        /// </summary>
        private bool ParseVSRemoteTarget()
        {

            int valueStart = remoteAddress.IndexOf(';');
            if( valueStart == -1 )
            {
                return false;
            }

            valueStart++;
            if( valueStart >= remoteAddress.Length )
            {
                return false;
            }

            // IndexOf returns -1 when no space follows, which makes the length negative. For
            // example VS:x;host1 has ';' at 4, so valueStart is 5 and the length is -1 - 5 = -6.
            int valueLength = remoteAddress.IndexOf(' ', valueStart) - valueStart;
            if( valueLength < 0 )
            {
                return false;
            }

            if( valueLength == 0 )
            {
                return false;
            }

            remoteAddress = remoteAddress.Substring( valueStart, valueLength );
            return true;
        }

    }
}
