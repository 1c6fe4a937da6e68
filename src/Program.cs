/*
 * Loads project settings from XML, wraps them in a JSON command and serves them over a WebSocket
 * on port 8081. Each new connection gets the full project. A message holding "search" and a colon
 * filters the project by the text after the colon and sends the result to every connected socket.
 * The socket list is shared by the callbacks and guarded by a lock.
 */
using Fleck;
using projectSettingsCore;
using projectSettingsCore.Containers;
using projectSettingsCore.Serialize;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ServerTest
{

    /// <summary>
    /// JSON envelope pairing an action name with a payload; only Action and Data are serialized.
    /// </summary>
    [DataContract]
    class Command<T>
    {
        public Command()
        {

        }
        public Command(T data, string action)
        {
            Action = action;
            Data = data;
        }
        public string Serialize()
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer serializer =
                new DataContractJsonSerializer(typeof(Command<T>));
          
            serializer.WriteObject(ms, this);
            // DataContractJsonSerializer writes UTF-8 by default, so decoding the buffer as UTF-8
            // gives the JSON text.
            var result = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return result;
           
        }

        [DataMember]
        public string Action { get; internal set; }
        [DataMember]
        public T Data { get; internal set; }

    }
    class Program
    {
      

        static void Main(string[] args)
        {
           

            Project p = new Project();

            XmlSerializeExtensions.Serializer = new XmlSerializeAntTargets();
            string projectFile = @"p:\Pipeline\Settings\projectSettings.xml";
            // Falls back to projectSettings.xml beside the executable; the fallback's existence is
            // not checked.
            if(!File.Exists(projectFile))
            {
                projectFile = AppDomain.CurrentDomain.BaseDirectory + "projectSettings.xml";
            }
            p.Deserialize(projectFile);
           

            // Built once; each opening connection gets this same command, serialized again.
            var command = new Command<Project>(p, "data");
           
            var allSockets = new List<IWebSocketConnection>();
            var server = new WebSocketServer("ws://0.0.0.0:8081");
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    lock(allSockets) allSockets.Add(socket);
                    socket.Send(command.Serialize());
                };
                socket.OnClose = () => { lock(allSockets) allSockets.Remove(socket); };
                socket.OnMessage = message =>
                {
                    
                    // Both parts may appear anywhere, so "x:search" qualifies and searches for
                    // "search".
                    if(message.Contains("search") && message.Contains(':'))
                    {
                        // Takes the text after the first colon.
                        var search = message.Split(new[] { ':' }, 2)[1];
                        StringFilter filter = new StringFilter();
                        filter.Needle = search;
                        filter.WholeWord = false;
                        filter.CaseSensitive = false;

                        Project filteredProject = p.Filter(filter,true);
                        // The result goes to every client, not only the sender.
                        lock(allSockets) foreach( var s in allSockets.ToList())
                        {
                            s.Send(new Command<Project>(filteredProject,"data").Serialize());
                        }

                    }

                };
            });



            // Blocks Main so the server keeps running until Enter is pressed.
            Console.ReadLine();
        }

    }
}
