/*
 * Runs one deployment session against a remote manager over a WebSocket. Connect opens the socket
 * and performs the challenge login; after it, EnableDeveloperMode, DisableAppSecurity, Upload and
 * CreateInstance each send a JSON request and check the reply. All traffic goes through Send and
 * Recv, which share the single socket and make a fresh timeout from AppArguments each call, and
 * through ExecTask, which blocks until a task ends, optionally calling OnKeepAlive meanwhile.
 * Connect must come first, since it creates the socket, and Upload must precede CreateInstance,
 * since it stores the appServiceID the instance request sends.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Text;

namespace pelvovo.DeployApp
{
    //---------------------------------------------------------------------------------------
    // The Mabager class implement communication to a pelvovo AppPlatform manager via
    // websockets.
    //
    // Exceptions are trown for error. In all cases, the event OnStatusChanged
    // is fired indicating what the manager is doing at the moment or if an error occured.
    //
    // When an exceoption is throun, the Manager does not do anything else until new commands
    // have been given.
    //---------------------------------------------------------------------------------------
    public class Manager
    {
        /// <summary>
        /// Raised with a step's status when the step starts, with Done when it succeeds and with
        /// Error just before the exception is rethrown. Handlers run synchronously on the calling
        /// thread.
        /// </summary>
        public event ManagerStatusChannged OnStatusChanged;
        /// <summary>
        /// Raised from the WebClient progress callback, and only when the percentage differs from
        /// the one reported last.
        /// </summary>
        public event ManagerUploadProgress OnUploadProgress;
        /// <summary>
        /// When any handler is attached, ExecTask calls it in a loop while a task is pending
        /// instead of blocking in Wait.
        /// </summary>
        public event ManagerKeepAlive OnKeepAlive;

        /// <summary>
        /// Tracks which reply IsAuthentictaing expects next. None means nothing has been sent,
        /// AppChallenge means the challenge request is out, and AppLogin means the login message is
        /// out.
        /// </summary>
        private enum WebSocketAuthentication
        {
            None,
            Login,
            Authenticate,
            LoginResult,
            AppChallenge,
            AppLogin
        }

        // the login can be done using mulitple steps
        private WebSocketAuthentication auth;

        /// <summary>
        /// Set from the ServiceUploaded reply in Upload and sent by CreateInstance; it stays empty
        /// until an upload succeeds.
        /// </summary>
        private string appServiceID = "";

        private AppArguments args;
        private AuthStruct authStruct;

        // websocket handling for the connection to the manager on the pelvovo AppPlatform
        private ClientWebSocket websocket;
        /// <summary>
        /// Replaced before every connect, send and receive, so each operation gets the full
        /// TimeOutMS on its own.
        /// </summary>
        private CancellationTokenSource timeOut;

        // holds a value in percent, whether the upload is already finished
        private int lastUploadPercentage = 0;


        /// <summary>
        /// Only stores the arguments; no connection is made until Connect.
        /// </summary>
        public Manager( AppArguments appArgs )
        {
            args = appArgs;
        }

        //------------------------------------------------------------------------
        // Throws the given exception and prints out the given message either
        // to the InnerException of the message or (if it doens't exist)
        //------------------------------------------------------------------------
        private void ThrowError( string errorMessage, Exception e )
        {
            // Prints the caller's context line, then the inner exception's message when there is
            // one, since a waited task reports its cause wrapped in an AggregateException.
            // Otherwise it prints the exception's own message.
            Console.Error.WriteLine( errorMessage );
            if( e.InnerException != null )
            {
                Console.Error.WriteLine( e.InnerException.Message );
            }
            else
            {
                Console.Error.WriteLine( e.Message );
            }

            // Rethrowing with throw e restarts the stack trace here, so callers see ThrowError as
            // the origin.
            throw e;
        }

        //------------------------------------------------------------------------
        // Request an upload id.
        //------------------------------------------------------------------------
        private string GetUploadID()
        {
            string value = "";

            try
            {
                // Request and reply are paired only by order: the next message received is taken
                // as the answer, so an unrelated message arriving first fails the mt check.
                Send( "{\"mt\":\"UploadAppRequest\"}" );
                string response = Recv();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // DeserializeObject returns Dictionary<string, object> for a JSON object. A reply
                // that is an array or plain value makes this cast throw, and the catch reports
                // that like any other failure.
                Dictionary<string, object> properties = (Dictionary<string, object>) serializer.DeserializeObject( response );
                if( properties.ContainsKey( "mt" ) == false )
                {
                    throw new Exception( "Websocket result: JSON doesn't contain mt property!" );
                }
                else if( !properties["mt"].Equals( "UploadAppRequestResult" ) )
                {
                    throw new Exception( string.Format( "Websocket result: JSON property mt is '{0}', but expected is 'UploadAppRequestResult'.", properties["mt"] ) );
                }

                if( properties.ContainsKey( "ID" ) == false )
                {
                    throw new Exception( "Websocket result: JSON doesn't contain ID property!" );
                }
                // ToString accepts the ID whether it arrives as a JSON number or a string, e.g. 17
                // becomes "17".
                value = properties["ID"].ToString();
            }
            catch( Exception e )
            {
                // ThrowError always throws, so the return below is reached only on success.
                ThrowError( "Error - failed to request an upload id.", e );
            }

            return value;
        }

        //------------------------------------------------------------------------
        // Basically starts the whole process
        //------------------------------------------------------------------------
        public void Connect( AuthStruct authStruct )
        {
            try
            {
                // Stored before connecting because IsAuthentictaing reads it to build the login
                // message.
                this.authStruct = authStruct;

                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Connect );
                // Each stage is bracketed by its own status and Done, so on success a listener
                // sees Connect, Done, Login, Done. On failure Error follows the last started
                // stage, which tells which stage failed.
                WebsocketConnect();
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Done );

                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Login );
                Login();
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Done );
            }
            catch( Exception e )
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Error );
                throw e;
            }
        }

        //------------------------------------------------------------------------
        // Enables the developer mode on the remote machine
        //------------------------------------------------------------------------
        public void EnableDeveloperMode()
        {
            try
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.EnableDevMode );
                // The src tag lets the loop below pick out the confirmation carrying the same src
                // from other status messages.
                Send( "{\"mt\":\"EditDeveloperModeStatus\",\"enable\":true, \"src\":\"deploy-tool\"}" );
                string responseRaw;
                Dictionary<string, object> properties;
                // Replies without the matching src are validated too and then skipped. Any reply
                // that is not an enabled DeveloperModeStatusEdited throws at once, even one whose
                // src differs.
                do
                {
                    responseRaw = Recv();
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    properties = (Dictionary<string, object>) serializer.DeserializeObject( responseRaw );
                    if( !properties.ContainsKey( "mt" ) )
                    {
                        throw new Exception( string.Format( "Manager.EnableDeveloperMode() failed - JSON property 'mt' found in response." ) );
                    }

                    if( !properties.ContainsKey( "enabled" ) )
                    {
                        throw new Exception( "Manager.EnableDeveloperMode() failed - JSON property 'enabled' not found in response." );
                    }

                    if( !properties["mt"].Equals( "DeveloperModeStatusEdited" ) )
                    {
                        throw new Exception( string.Format( "Manager.EnableDeveloperMode() failed - JSON property 'mt' is '{0}', but 'DeveloperModeStatusEdited' had been expected", properties["mt"] ) );
                    }

                    // The cast throws InvalidCastException if enabled is not a JSON boolean; the
                    // catch below reports it as Error.
                    if( !(bool) properties["enabled"] )
                    {
                        throw new Exception( "Manager.EnableDeveloperMode() failed - JSON property 'enabled' is set to false" );
                    }

                } while( !properties.ContainsKey( "src" ) || !properties["src"].Equals( "deploy-tool" ) );

                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Done );
            }
            catch( Exception e )
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Error );
                throw e;
            }
        }


        //------------------------------------------------------------------------
        // Disables the app security of the remote
        //------------------------------------------------------------------------
        public void DisableAppSecurity()
        {
            try
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.DisableAppSecurity );
                // Follows the same pattern as EnableDeveloperMode: the loop waits for the
                // AppSecurityEdited reply whose src matches, and any other reply type throws.
                Send( "{\"mt\":\"EditAppSecurity\",\"status\":false, \"src\":\"deploy-tool\"}");
                string responseRaw;
                Dictionary<string, object> properties;
                do
                {
                    responseRaw = Recv();
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    properties = (Dictionary<string, object>) serializer.DeserializeObject( responseRaw );
                    if( !properties.ContainsKey( "mt" ) )
                    {
                        throw new Exception( string.Format( "Manager.DisableAppSecurity() failed - JSON property 'mt' found in response." ) );
                    }

                    if( !properties.ContainsKey( "status" ) )
                    {
                        throw new Exception( "Manager.DisableAppSecurity() failed - JSON property 'status' not found in response." );
                    }

                    if( !properties["mt"].Equals( "AppSecurityEdited" ) )
                    {
                        throw new Exception( string.Format( "Manager.EnableDeveloperMode() failed - JSON property 'mt' is '{0}', but 'AppSecurityEdited' had been expected", properties["mt"] ) );
                    }

                    // Here a status of true in the reply means security is still on, which counts
                    // as failure.
                    if( (bool) properties["status"] )
                    {
                        throw new Exception( "Manager.EnableDeveloperMode() failed - JSON property 'status' is set to false" );
                    }

                } while( !properties.ContainsKey( "src" ) || !properties["src"].Equals( "deploy-tool" ) );

                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Done );
            }
            catch( Exception e )
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Error );
                throw e;
            }
        }

        //------------------------------------------------------------------------
        // Uploads a file for the given app name to the remote machine, replacinng
        // the binary there if it exists.
        //------------------------------------------------------------------------
        public void Upload( string fileName, string appName )
        {
            try
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.UploadFile );
                // The id comes over the WebSocket before the HTTP post and is passed to it as
                // post-id.
                string uploadID = GetUploadID();

                // The same appName fills service-id, file-name and title. For example appName
                // My_App with id 17 gives
                // ...?service-id=My_App&file-name=My_App&post-id=17&title=My_App&no-execute=1 on
                // RemoteAddress.
                string uri = string.Format("http://{0}/manager/upload?service-id={1}&file-name={2}&post-id={3}&title={4}&no-execute=1",
                                            args.RemoteAddress, appName, appName, uploadID, appName);
                // The whole file is loaded into one array sized from the stream length, so the
                // body is posted in a single call.
                FileStream fs = new FileStream(fileName, FileMode.Open);
                int length = (int)fs.Length;
                byte[] value = new byte[length];
                fs.Read(value, 0, length);
                fs.Close();
                WebClient client = new WebClient();

                // Progress callbacks reach httpClient_UploadProgressChanged while ExecTask waits
                // for the HTTP post.
                client.UploadProgressChanged += new UploadProgressChangedEventHandler(httpClient_UploadProgressChanged);
                // The HTTP response body is discarded; the outcome is read from the WebSocket
                // messages that follow.
                ExecTask(client.UploadDataTaskAsync(new Uri(uri), value));
                client.Dispose();
                string responseRaw = Recv();

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> properties = (Dictionary<string, object>)serializer.DeserializeObject(responseRaw);
                // The first WebSocket message after the post decides the result.
                // UploadServiceResult at this point means failure, while ServiceUploaded means
                // success and must carry appServiceID.
                if (properties.ContainsKey("mt") == false)
                {
                    throw new Exception("Manager.UploadFile() failed - JSON property 'mt' not found in response");
                }
                else if (properties["mt"].Equals("UploadServiceResult"))
                {
                    // A missing error field counts as 0 and prints UNKOWN instead of the table's
                    // first entry. A code past the end of managerErrors prints UNKOWN with the
                    // number, e.g. UNKOWN (500).
                    int errorCode = (properties.ContainsKey("error") ? (int)properties["error"] : 0);
                    string errorString = "";
                    if (errorCode == 0)
                    {
                        errorString = "UNKOWN";
                    }
                    else if (errorCode >= managerErrors.Length)
                    {
                        errorString = "UNKOWN (" + errorCode + ")";
                    }
                    else
                    {
                        errorString = managerErrors[errorCode];
                    }
                    throw new Exception("Manager.UploadFile() failed with error " + errorString);
                }
                else if (!properties["mt"].Equals("ServiceUploaded"))
                {
                    throw new Exception(string.Format("Manager.UploadFile failed - JSON property 'mt' is '{0}', but 'DeveloperModeStatusEdited' had been expected", properties["mt"]));
                }
                else if (properties.ContainsKey("appServiceID") == false)
                {
                    throw new Exception("Manager.UploadFile() failed - JSON property 'appServiceID' not found in response");
                }
                // Kept for CreateInstance; the cast requires the id to arrive as a JSON string.
                appServiceID = (string)properties["appServiceID"];

                // the second response {"connections":0,"producers":0,"consumers":1,"consumers":0,"mt":"UploadServiceResult","src":"app"}
                responseRaw = Recv();
                // After success a second message with mt UploadServiceResult must follow. Only its
                // mt is checked, and it is read here so that the next Recv does not take it as the
                // answer to a later request.
                properties = (Dictionary<string, object>)serializer.DeserializeObject(responseRaw);
                if (properties.ContainsKey("mt") == false)
                {
                    throw new Exception("Manager.UploadFile() failed - JSON property 'mt' not found in second response");
                }
                else if (!properties["mt"].Equals("UploadServiceResult"))
                {
                    throw new Exception(string.Format("Manager.UploadFile() failed - JSON property 'mt' is '{0}', but 'UploadServiceResult' had been expected", properties["mt"]));
                }
                if (OnStatusChanged != null) OnStatusChanged(this, ManagerStatus.Done);
            }
            catch( Exception e )
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Error );
                throw e;
            }
        }

        /// <summary>
        /// Passes on only changes, so several callbacks at 42 percent produce a single
        /// OnUploadProgress(42). Nothing is tracked when no handler is attached.
        /// </summary>
        void httpClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if( OnUploadProgress != null )
            {
                if( e.ProgressPercentage != lastUploadPercentage )
                {
                    lastUploadPercentage = e.ProgressPercentage;
                    OnUploadProgress( this, lastUploadPercentage );
                }
            }
        }

        //------------------------------------------------------------------------
        // Creates an ínstance for the app. An already existing instance is not
        // reported as an error.
        //------------------------------------------------------------------------
        public void CreateInstance()
        {
            try
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.AddingInstance );
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The request serializes MessageAddInstance with the service id from Upload plus
                // the app name and domain from the arguments.
                string addInstanceMessage = serializer.Serialize( new MessageAddInstance( appServiceID, args.AppName, args.AppDomain ) );
                Send( addInstanceMessage );
                addInstanceMessage = Recv();
                Dictionary<string, object> properties = (Dictionary<string, object>) serializer.DeserializeObject( addInstanceMessage );
                if( properties.ContainsKey( "mt" ) == false )
                {
                    throw new Exception( string.Format( "Manager.CreateInstance() failed - JSON property 'mt' not found in response" ) );
                }
                else if( !properties["mt"].Equals( "EditInstanceResult" ) && !properties["mt"].Equals( "AddInstanceResult" ) )
                {
                    throw new Exception( string.Format( "Manager.UploadFile failed - JSON property 'mt' is {0}, but 'EditInstanceResult' or 'AddInstanceResult' had been expected", properties["mt"] ) );
                }

                // An error is tolerated only when it maps to TM_ERROR_INST_EXISTS, entry 21 of
                // managerErrors, so deploying over an existing instance still ends with Done.
                if( properties.ContainsKey( "error" ) )
                {
                    int errorCode = (int) properties["error"];
                    // Unlike Upload, code 0 is looked up in the table here, and a code past the
                    // end becomes UNKOWN with the number.
                    string errorString = ( errorCode >= managerErrors.Length ) ? "UNKOWN (" + errorCode + ")" : managerErrors[errorCode];

                    if( errorString != "TM_ERROR_INST_EXISTS" )
                    {
                        throw new Exception( "Manager.CreateInstance() failed with error " + errorString );
                    }
                }

                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Done );
            }
            catch( Exception e )
            {
                if( OnStatusChanged != null ) OnStatusChanged( this, ManagerStatus.Error );
                throw e;
            }
        }

        //------------------------------------------------------------------------
        // Execute the given task if no callback has been set. Else, the callback
        // is triggerted repeatedly until the teask had finished. Since there is
        // no wait option that takes a callback, we have todo it oursevels.
        // Either way, the exception of a failed or cancelled task is thrown.
        //------------------------------------------------------------------------
        private void ExecTask( Task task )
        {
            // With no keep-alive handler the thread simply blocks in Wait.
            if( OnKeepAlive == null )
            {
                task.Wait();
            }
            else
            {
                // The loop has no pause, so OnKeepAlive is called again as soon as it returns
                // until the task completes.
                while( !task.IsCompleted )
                {
                    OnKeepAlive( this );
                }
                // Wait on a finished task returns at once after success, but throws an
                // AggregateException wrapping the cause if the task faulted or was canceled, e.g.
                // by the timeout. The public steps pass that exception on to their callers.
                task.Wait();
            }
        }

        //------------------------------------------------------------------------
        // Connects to the pelvovo AppPlatform manager over websockets
        //------------------------------------------------------------------------
        private void WebsocketConnect()
        {
            // The source cancels after TimeOutMS, e.g. the default 60000 gives the connect up to
            // one minute.
            timeOut = new CancellationTokenSource( args.TimeOutMS );
            websocket = new ClientWebSocket();

            Task task = websocket.ConnectAsync( new Uri( "ws://" + args.RemoteAddress + "/manager" ), timeOut.Token );
            ExecTask( task );
        }

        //------------------------------------------------------------------------
        // Send the given message, within the timeout
        //------------------------------------------------------------------------
        public void Send( string msg )
        {
            // The message goes out UTF-8 encoded as one text frame marked as the end of the
            // message.
            timeOut = new CancellationTokenSource( args.TimeOutMS );
            Task task = websocket.SendAsync( new ArraySegment<byte>( Encoding.UTF8.GetBytes( msg ) ), WebSocketMessageType.Text, true, timeOut.Token );
            ExecTask( task );
        }

        //------------------------------------------------------------------------
        // Receives a message, within the timeout, in as many frames as it takes.
        // The buffer starts with the given size and grows for a longer message.
        //------------------------------------------------------------------------
        public string Recv( int maxSize = 1024 )
        {
            // numRead counts the bytes already filled, so each ReceiveAsync writes after them.
            int numRead = 0;

            Task<WebSocketReceiveResult> task;
            var buffer = new byte[maxSize];
            // One timeout covers the whole message, all frames together.
            timeOut = new CancellationTokenSource( args.TimeOutMS );
            do
            {
                // The buffer doubles only when full. For example a 3000-byte message with the
                // default 1024 grows to 2048 and then 4096 before the last 952 bytes arrive.
                if( numRead == buffer.Length )
                {
                    Array.Resize( ref buffer, buffer.Length * 2 );
                }
                task = websocket.ReceiveAsync( new ArraySegment<byte>( buffer, numRead, buffer.Length - numRead ), timeOut.Token );
                ExecTask( task );
                numRead += task.Result.Count;
            } while( !task.Result.EndOfMessage );

            // Decoding only after the last frame keeps a multi-byte UTF-8 character from being
            // split across frames.
            return Encoding.UTF8.GetString( buffer, 0, numRead );
        }

        //------------------------------------------------------------------------
        // Do login on the manager: repeat all send and receive proces until no
        // more log requests have been replied.
        //------------------------------------------------------------------------
        public void Login()
        {
            // Starting with an empty response is harmless, because in the None state the message
            // is ignored and only the challenge request is sent.
            string response = "";
            auth = WebSocketAuthentication.None;
            // Each pass hands the latest reply to IsAuthentictaing, which sends the next request.
            // None sends AppChallenge, the challenge reply triggers the login message, and the
            // AppLoginResult reply ends the loop, so a successful login takes exactly two Recv
            // calls.
            while( IsAuthentictaing( response ) )
            {
                response = Recv();
            }
        }
 
        //------------------------------------------------------------------------
        // Used for the login process: if auth is not set to None, the received
        // result is checked to see, if the login continues.
        //------------------------------------------------------------------------
        private bool IsAuthentictaing( string message )
        {
            bool isAuthenticating = true;
            switch( auth )
            {
                case WebSocketAuthentication.None:
                    auth = WebSocketAuthentication.AppChallenge;
                    Send( "{ \"mt\":\"AppChallenge\" }" );
                    break;
               case WebSocketAuthentication.AppChallenge:
                    {
                        // this is the response: {"mt":"AppChallengeResult","challenge":"78c7ff30cc817873","src":"Router","ok":true,"type":"client","status":"0"}
                        // and is parssined for the challenge key
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        Dictionary<string, object> properties = (Dictionary<string, object>) serializer.DeserializeObject( message );

                        if( !properties.ContainsKey( "mt" ) )
                        {
                            throw new Exception( "ERROR: AppWebsocket AppChallenge response dosn't contain property 'mt'" );
                        }

                        if( !properties.ContainsKey( "challenge" ) )
                        {
                            throw new Exception( "ERROR: AppWebsocket AppChallenge response dosn't contain property 'challenge'" );
                        }

                        if( !properties["mt"].Equals( "AppChallengeResult" ) )
                        {
                            throw new Exception( string.Format( "ERROR: expected messageType AppChallengeResult didn't occur, instead {0}",
                                                                properties.ContainsKey( "mt" ) ? properties["mt"] : "<unkown message>" ) );
                        }
                    
                        // The challenge is passed on as the raw deserialized value, together with
                        // the credentials stored by Connect.
                        MessageAppLogin appLogin = new MessageAppLogin( authStruct, properties["challenge"] );

                        auth = WebSocketAuthentication.AppLogin;
                        Send( serializer.Serialize( appLogin ) );
                        break;
                    }
                case WebSocketAuthentication.AppLogin:
                    {
                        // this is the response: {"mt":"AppLoginResult","src":"Router","ok":true,"capabilities":{"alias":[""],"number":[""]},"ntlm":true}
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        Dictionary<string, object> properties = (Dictionary<string, object>) serializer.DeserializeObject( message );

                        if( !properties.ContainsKey( "mt" ) )
                        {
                            throw new Exception( "ERROR: AppWebsocket AppChallenge response dosn't contain property 'mt'" );
                        }

                        if( !properties["mt"].Equals( "AppLoginResult" ) )
                        {
                            throw new Exception( string.Format( "ERROR: expected messageType AppLoginResult didn't occur, instead {0}",
                                                                 properties["mt"] ) );
                        }

                        // A missing ok field is treated the same as ok being false.
                        if( !properties.ContainsKey( "ok" ) || !(bool) properties["ok"] )
                        {
                            throw new Exception( string.Format( "ERROR: unauthorized, wrong user/password combination" ) );
                        }

                        // Resetting to None lets a later Login start again from the challenge
                        // request.
                        auth = WebSocketAuthentication.None;
                        isAuthenticating = false;
                        break;
                    }
                default:
                    break;
            }

            return isAuthenticating;
        }

        /// <summary>
        /// Indexed by the numeric error field of manager replies, e.g. error 21 gives
        /// TM_ERROR_INST_EXISTS. Upload and CreateInstance print a code beyond the last entry as
        /// UNKOWN with the number.
        /// </summary>
        private static string[] managerErrors = new string[] {"TM_ERROR_NONE",
                                                              "TM_ERROR_RESTORE_EDIT",
                                                              "TM_ERROR_RESTORE_REMOVE",
                                                              "TM_ERROR_RESTORE_INIT",
                                                              "TM_ERROR_RESTORE_PROCESS",
                                                              "TM_ERROR_RESTORE_DATABASE",
                                                              "TM_ERROR_RESTORE_JSON",
                                                              "TM_ERROR_RESTORE_RUNNING",
                                                              "TM_ERROR_RESTORE_APP_SERVICE_MISSING",
                                                              "TM_ERROR_RESTORE_OWNER",
                                                              "TM_ERROR_RESTORE_ADD_INSTANCE",
                                                              "TM_ERROR_CERTIFICATE_POST_FAILED",
                                                              "TM_ERROR_CERTIFICATE_CHAIN_INVALID",
                                                              "TM_ERROR_CERTIFICATE_PARSING_FAILED",
                                                              "TM_ERROR_CERTIFICATE_PRIVATE_KEY_INVALID",
                                                              "TM_ERROR_CERTIFICATE_PUBLIC_KEY_INVALID",
                                                              "TM_ERROR_CERTIFICATE_UPDATE_FAILED",
                                                              "TM_ERROR_RESTORE_MANAGER",
                                                              "TM_ERROR_DATABASE_TASK_FAILED",
                                                              "TM_ERROR_INSTANCE",
                                                              "TM_ERROR_ARGS",
                                                              "TM_ERROR_INST_EXISTS",
                                                              "TM_ERROR_INST_WEBSERVER_PATH",
                                                              "TM_ERROR_INST_DBNAME",
                                                              "TM_ERROR_INST_DBUSR",
                                                              "TM_ERROR_INST_ADD_FAILED",
                                                              "TM_ERROR_INST_REMOVE_FAILED",
                                                              "TM_ERROR_INST_EDIT_FAILED",
                                                              "TM_ERROR_INST_START_FAILED",
                                                              "TM_ERROR_INST_STOP_FAILED",
                                                              "TM_ERROR_INST_DATABASE",
                                                              "TM_ERROR_INST_RUNNING",
                                                              "TM_ERROR_INST_NOT_RUNNING",
                                                              "TM_ERROR_INST_NOT_AVAILABLE",
                                                              "TM_ERROR_SERV_NOT_AVAILABLE",
                                                              "TM_ERROR_SERV_ADD_FAILED",
                                                              "TM_ERROR_SERV_INSTALL_FAILED",
                                                              "TM_ERROR_SERV_UPDATE_FAILED",
                                                              "TM_ERROR_SERV_UPLOAD_FAILED",
                                                              "TM_ERROR_SERV_REMOVE_FAILED",
                                                              "TM_ERROR_SERV_STOP_FAILED",
                                                              "TM_ERROR_SERV_START_FAILED",
                                                              "TM_ERROR_SERV_UPD_VER_FAILED",
                                                              "TM_ERROR_SERV_NOT_RESPONDING",
                                                              "TM_ERROR_SERV_NOT_RESPONDING_DEBUG",
                                                              "TM_ERROR_SERV",
                                                              "TM_ERROR_SERV_CONNECT",
                                                              "TM_ERROR_SERV_NOT_RUNNING",
                                                              "TM_ERROR_SERV_EXISTS",
                                                              "TM_ERROR_SERV_RUNNING",
                                                              "TM_ERROR_APP_STORE_JSON",
                                                              "TM_ERROR_APP_STORE_URL",
                                                              "TM_ERROR_PLATFORM_NO_UPDATE",
                                                              "TM_ERROR_PLATFORM_HTTP",
                                                              "TM_ERROR_PLATFROM_UPDATE_RUNNING",
                                                              "TM_ERROR_PLATFORM_MAINTAINENCE",
                                                              "TM_ERROR_PLATFORM_DOWNLOAD",
                                                              "TM_ERROR_PLATFORM_VALIDATE_FS",
                                                              "TM_ERROR_PLATFORM_VALIDATE_DIR",
                                                              "TM_ERROR_PLATFORM_VALIDATE_MOUNT",
                                                              "TM_ERROR_PLATFORM_VALIDATE_LABEL",
                                                              "TM_ERROR_PLATFORM_VALIDATE_VER",
                                                              "TM_ERROR_PLATFORM_VALIDATE_RAMDISK",
                                                              "TM_ERROR_PLATFORM_VALIDATE_ROOTFS",
                                                              "TM_ERROR_PLATFORM_VALIDATE_KERNEL5",
                                                              "TM_ERROR_PLATFORM_VALIDATE_KERNEL7",
                                                              "TM_ERROR_PLATFORM_VALIDATE_BOOTDIR",
                                                              "TM_ERROR_PLATFORM_VALIDATE_MISSING",
                                                              "TM_ERROR_PLATFORM_VALIDATE_UNMOUNT",
                                                              "TM_ERROR_PLATFORM_INSTALL_UNMOUNT",
                                                              "TM_ERROR_PLATFORM_INSTALL_MOUNT",
                                                              "TM_ERROR_PLATFORM_INSTALL_PARTITION",
                                                              "TM_ERROR_PLATFORM_INSTALL_FILE",
                                                              "TM_ERROR_STATISTICS",
                                                              "TM_ERROR_STATISTICS_DATABASE",
                                                              "TM_ERROR_SERVICE_CRASHED",
                                                              "TM_ERROR_LINUX_USER_PW_EMPTY",
                                                              "TM_ERROR_LINUX_USER_CURRENT_PW_EMPTY",
                                                              "TM_ERROR_LINUX_USER_PW_NO_MATCH",
                                                              "TM_ERROR_LINUX_USER_PW_NOT_CORRECT",
                                                              "TM_ERROR_LINUX_USER_PW_FAILED",
                                                              "TM_ERROR_SERVICE_USER_CREATE_FAILED",
                                                              "TM_ERROR_DEVELOPER_MODE_NOT_ENABLED",
                                                              "TM_ERROR_DISK_MONITOR_FAILED",
                                                              "TM_ERROR_APP_DOMAIN_FAILED",
                                                              "TM_ERROR_SET_APP_PASSWORD_FAILED",
                                                              "TM_ERROR_UPLOAD_BIN_NOT_VALID"};


    }
}
