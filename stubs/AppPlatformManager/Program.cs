//---------------------------------------------------------------------------------------
// A plain stand-in for the pelvovo AppPlatform manager, not the real manager: it answers
// the websocket messages on /manager and takes the uploads on /manager/upload as
// deploy-app uses them, and stores each uploaded binary in a folder. It commands no
// other machine and runs nothing that is uploaded.
//
// Arguments: --urls URL (where it listens), --password PASSWORD (default pwd) and
// --dir FOLDER (where the uploads are stored, default the current folder). It sends each
// message in frames of at most FRAME_SIZE bytes, as a websocket peer may split a message.
//---------------------------------------------------------------------------------------
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace pelvovo.AppPlatformManager
{
    public class Program
    {
        // the index of TM_ERROR_INST_EXISTS in the manager's error table
        private const int TM_ERROR_INST_EXISTS = 21;

        private const int FRAME_SIZE = 16;

        private static string password;
        private static string dir;

        // the websocket that requested each upload id
        private static int lastUploadID = 0;
        private static ConcurrentDictionary<int, WebSocket> uploads = new ConcurrentDictionary<int, WebSocket>();

        // the names of the instances added so far
        private static ConcurrentDictionary<string, bool> instances = new ConcurrentDictionary<string, bool>();

        public static void Main( string[] args )
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder( args );
            builder.Logging.ClearProviders();
            password = builder.Configuration["password"] ?? "pwd";
            dir = builder.Configuration["dir"] ?? Directory.GetCurrentDirectory();
            Directory.CreateDirectory( dir );

            WebApplication app = builder.Build();
            app.UseWebSockets();
            app.Map( "/manager", HandleManager );
            app.MapPost( "/manager/upload", HandleUpload );
            app.Start();
            Console.WriteLine( string.Format( "AppPlatform manager stand-in listening on {0}", string.Join( " ", app.Urls ) ) );
            app.WaitForShutdown();
        }

        //------------------------------------------------------------------------
        // Answers each message of one websocket connection on /manager until
        // the connection ends.
        //------------------------------------------------------------------------
        private static async Task HandleManager( HttpContext context )
        {
            if( !context.WebSockets.IsWebSocketRequest )
            {
                context.Response.StatusCode = 400;
                return;
            }

            WebSocket websocket = await context.WebSockets.AcceptWebSocketAsync();
            string challenge = "";
            try
            {
                string message;
                while( ( message = await Recv( websocket ) ) != null )
                {
                    JsonElement properties = JsonDocument.Parse( message ).RootElement;
                    string mt = Text( properties, "mt" );
                    Console.WriteLine( string.Format( "websocket: {0}", mt ) );
                    switch( mt )
                    {
                        case "AppChallenge":
                            challenge = Convert.ToHexStringLower( RandomNumberGenerator.GetBytes( 8 ) );
                            await Send( websocket, new { mt = "AppChallengeResult", challenge = challenge } );
                            break;
                        case "AppLogin":
                            await Send( websocket, new { mt = "AppLoginResult", ok = Text( properties, "digest" ) == Digest( properties, challenge ) } );
                            break;
                        case "EditDeveloperModeStatus":
                            await Send( websocket, new { mt = "DeveloperModeStatusEdited", enabled = properties.GetProperty( "enable" ).GetBoolean(), src = Text( properties, "src" ) } );
                            break;
                        case "EditAppSecurity":
                            await Send( websocket, new { mt = "AppSecurityEdited", status = properties.GetProperty( "status" ).GetBoolean(), src = Text( properties, "src" ) } );
                            break;
                        case "UploadAppRequest":
                            int uploadID = Interlocked.Increment( ref lastUploadID );
                            uploads[uploadID] = websocket;
                            await Send( websocket, new { mt = "UploadAppRequestResult", ID = uploadID } );
                            break;
                        case "AddInstance":
                            if( instances.TryAdd( Text( properties, "appName" ), true ) )
                            {
                                await Send( websocket, new { mt = "AddInstanceResult" } );
                            }
                            else
                            {
                                await Send( websocket, new { mt = "AddInstanceResult", error = TM_ERROR_INST_EXISTS } );
                            }
                            break;
                    }
                }
            }
            catch( WebSocketException )
            {
                // the tool ends without closing the connection
            }
        }

        //------------------------------------------------------------------------
        // Stores the posted binary and tells the websocket that requested the
        // upload id that the service has been uploaded.
        //------------------------------------------------------------------------
        private static async Task HandleUpload( HttpContext context )
        {
            string serviceID = context.Request.Query["service-id"];
            string fileName = context.Request.Query["file-name"];
            int uploadID = int.Parse( context.Request.Query["post-id"] );
            Console.WriteLine( string.Format( "upload: {0} for post-id {1}", fileName, uploadID ) );

            using( FileStream file = File.Create( Path.Combine( dir, fileName ) ) )
            {
                await context.Request.Body.CopyToAsync( file );
            }

            WebSocket websocket;
            if( uploads.TryRemove( uploadID, out websocket ) )
            {
                await Send( websocket, new { mt = "ServiceUploaded", appServiceID = serviceID } );
                await Send( websocket, new { mt = "UploadServiceResult", src = "app" } );
            }
        }

        //------------------------------------------------------------------------
        // The digest an AppLogin message must hold for the given challenge and
        // this manager's password.
        //------------------------------------------------------------------------
        private static string Digest( JsonElement login, string challenge )
        {
            string s = string.Format( "{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                                      Text( login, "app" ),
                                      Text( login, "domain" ),
                                      Text( login, "sip" ),
                                      Text( login, "guid" ),
                                      Text( login, "dn" ),
                                      challenge,
                                      password );
            return Convert.ToHexStringLower( SHA256.HashData( Encoding.UTF8.GetBytes( s ) ) );
        }

        private static string Text( JsonElement properties, string name )
        {
            return properties.GetProperty( name ).GetString();
        }

        //------------------------------------------------------------------------
        // Receives one text message, or null when the connection is closed
        //------------------------------------------------------------------------
        private static async Task<string> Recv( WebSocket websocket )
        {
            byte[] buffer = new byte[4096];
            MemoryStream message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await websocket.ReceiveAsync( new ArraySegment<byte>( buffer ), CancellationToken.None );
                if( result.MessageType == WebSocketMessageType.Close )
                {
                    return null;
                }
                message.Write( buffer, 0, result.Count );
            } while( !result.EndOfMessage );

            return Encoding.UTF8.GetString( message.ToArray() );
        }

        //------------------------------------------------------------------------
        // Sends the given object as one JSON text message, split into frames
        //------------------------------------------------------------------------
        private static async Task Send( WebSocket websocket, object message )
        {
            byte[] json = Encoding.UTF8.GetBytes( JsonSerializer.Serialize( message ) );
            for( int offset = 0; offset < json.Length; offset += FRAME_SIZE )
            {
                int count = Math.Min( FRAME_SIZE, json.Length - offset );
                await websocket.SendAsync( new ArraySegment<byte>( json, offset, count ), WebSocketMessageType.Text, offset + count == json.Length, CancellationToken.None );
            }
        }
    }
}
