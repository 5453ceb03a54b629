/*
 * Bridges script code and a native plugin through JSON messages, as a Unity singleton component.
 * On the first Awake it resolves the server and lobby, sends a StartPlugin message at once, and
 * registers the user-agent handler. Start launches two background threads. One drains the outgoing
 * async queue every 16 ms. The other pulls raw strings from the plugin every 33 ms and
 * deserializes them into a shared list under a lock. Update dispatches those parsed messages to
 * registered delegates on the main thread, and it takes over either thread's work when that thread
 * reference is null. OnDestroy sets a volatile stop flag and joins both threads.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using System.Threading;

namespace Elbevan.Zion
{
    using Elbevan.Native;

    public class ZionMessageCenter : ZionSingleton<ZionMessageCenter>
    {
        /// <summary>
        /// Static, so the plugin startup in Awake runs once even if another instance awakes; it is
        /// set only after StartPlugin is sent and the handler is registered.
        /// </summary>
        public static bool isAwake = false;

        /// <summary>
        /// Awake indexes servers with currentServer and startLobbies with currentLobby only when
        /// zionServer or zionLobbyId is empty; an out-of-range index then throws.
        /// </summary>
        public string[] servers;
        public string[] startLobbies;
        public int currentServer;
        public int currentLobby;
        public string zionServer = string.Empty;
        public string zionLobbyId = string.Empty;
        public string configUsageServer = "https://api.vrservice.example";
        public string allWorldsPlaylist = "playlist/AllWorlds";
        public string infoFlatPartial = "flatpartials/Info";
        public string userAgent = string.Empty;
        public string buildNumber = string.Empty;
        public string deviceId = string.Empty;
        public string idleRequestServer = "https://cdn.vrservice.example/images/speedtest/random_400MB.dat";

        /// <summary>
        /// When false, parsed messages with no handler stay in the list and are retried every
        /// frame, so a handler added later still receives them.
        /// </summary>
        public bool discardUnhandledMessages = false;
        /// <summary>
        /// Set when a Fetch message is sent, which may happen on the sender thread, and cleared
        /// when OnFetchComplete or OnFetchFailed is dispatched.
        /// </summary>
        public bool awaitingFetch = false;

        public string GetServer()
        {
            return zionServer + "/" + zionLobbyId;
        }

        public string GetAllWorldsPlaylist()
        {
            return zionServer + "/" + allWorldsPlaylist;
        }

        public string GetInfoFlatPartial()
        {
            return zionServer + "/" + infoFlatPartial;
        }

        void Awake()
        {
            if (!ZionMessageCenter.isAwake)
            {
                Logger.DebugLog("ZionMessageCenter::Awake zionServer: " + zionServer);
                if (String.IsNullOrEmpty(zionServer))
                {
                    // A value assigned before Awake, such as one set in the inspector, takes
                    // precedence over the array entry.
                    zionServer = servers[currentServer];
                }

                if (String.IsNullOrEmpty(zionLobbyId))
                {
                    zionLobbyId = startLobbies[currentLobby];
                }

                string deviceSDK = ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().getDeviceType().ToString().ToLower();
                Dictionary<string, object> startPluginParams = new Dictionary<string, object>();
                startPluginParams["server"] = zionServer;
                Logger.DebugLog("ZionMessageCenter::Awake zionServer: " + zionServer);
                startPluginParams["lobby"] = zionLobbyId;
                startPluginParams["configServer"] = configUsageServer;
                startPluginParams["deviceSDK"] = deviceSDK;
                startPluginParams["idleRequestServer"] = idleRequestServer;

                // Produces text such as " with X by Y", with a leading space.
                if (Global.ViewerName != string.Empty)
                {
                    startPluginParams["hardware_extra"] = string.Format(" with {0} by {1}", Global.ViewerName, Global.ViewerVendor);
                }

                // Sent synchronously, so it goes straight to the plugin and leaves before anything
                // waiting in the async queue.
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.StartPlugin,
                    "params",startPluginParams);

                // Registered in Awake, so it is in place before Update can dispatch the plugin's
                // reply.
                ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnAnnounceUserAgent, AnnounceUserAgent);

                ZionMessageCenter.isAwake = true;
            }
        }
        
        void Start()
        {
            msgParserThread = new System.Threading.Thread(MessageParserJob);
            msgParserThread.Name = "MessageParserJob";
            msgParserThread.Start();
        
            sendMsgAsyncThread = new System.Threading.Thread(SendMessageAsyncJob);
            sendMsgAsyncThread.Name = "SendMessageAsyncJob";
            sendMsgAsyncThread.Start();
        }
        
        void Update()
        {
            // Both references are null after OnDestroy, so from then on this per-frame fallback
            // parses and sends one queued message per frame.
            if (msgParserThread == null)
                ParseOutstandingMessages();
            if (sendMsgAsyncThread == null)
                SendOutstandingMessages();
            // Dispatch always happens here, so handlers run on the main thread.
            ProcessMessagesFromPlugin();
        }
        
        void OnDestroy()
        {
            // Each loop checks the flag, so Join waits at most for one pass plus a 16 or 33 ms
            // sleep.
            shouldStopThreads = true;
        
            if (sendMsgAsyncThread != null)
            {
                sendMsgAsyncThread.Join();
                sendMsgAsyncThread = null;
            }
        
            if (msgParserThread != null)
            {
                msgParserThread.Join();
                msgParserThread = null;
            }
        }
        
        /// <summary>
        /// One multicast delegate per message type; ProcessMessagesFromPlugin treats a type with no
        /// key as unhandled.
        /// </summary>
        private Dictionary<string, HandleMessage> _messageHandlers = new Dictionary<string, HandleMessage>();
        
        public delegate void HandleMessage(string messageType, Dictionary<string, object> jsonDict);
        
        /// <summary>
        /// Adding the same delegate twice makes it run twice for each message.
        /// </summary>
        public void AddMessageHandler(string messageType, HandleMessage handlerDelegate)
        {
            if (_messageHandlers.ContainsKey(messageType))
            {
                HandleMessage handlers = _messageHandlers[messageType];
                _messageHandlers[messageType] = handlers + handlerDelegate;
            }
            else
            {
                _messageHandlers[messageType] = handlerDelegate;
            }
        }
        
        public void RemoveMessageHandler(string messageType, HandleMessage handlerDelegate)
        {
            if (_messageHandlers.ContainsKey(messageType))
            {
                HandleMessage handlers = _messageHandlers[messageType];
                // Removes the last occurrence; when nothing is left the key is dropped, so the
                // type counts as unhandled again.
                handlers -= handlerDelegate;
                if (handlers != null)
                {
                    _messageHandlers[messageType] = handlers;
                }
                else
                {
                    _messageHandlers.Remove(messageType);
                }
            }
        }
        
        /// <summary>
        /// Writes the type key into the caller's dictionary only if it is absent, so a type the
        /// caller already set wins in the JSON, while the Fetch check still uses the messageType
        /// argument.
        /// </summary>
        private void SendMessageInternal(string messageType, Dictionary<string, object> jsonDict)
        {
            if (!jsonDict.ContainsKey(ZionMessageFormat.MessageTypeKey))
                jsonDict[ZionMessageFormat.MessageTypeKey] = messageType;
            
            string jsonMessage = MiniJSON.Json.Serialize(jsonDict);
            ZionComm.ZionCommSendMessageFromScript(jsonMessage);

            if (messageType == ZionMessageFormat.Fetch)
            {
                awaitingFetch = true;
            }
        }
        
        /// <summary>
        /// Sends at most one message per call, holding the lock only for the dequeue so
        /// serialization and the native send happen outside it.
        /// </summary>
        private void SendOutstandingMessages()
        {
            Message message;
            lock (_messageAsyncQueue)
            {
                if (_messageAsyncQueue.Count == 0)
                    return;
                message = _messageAsyncQueue.Dequeue();
            }
            SendMessageInternal(message.messageType, message.jsonDict);
        }
        
        private void SendMessageAsyncJob()
        {
            while (!shouldStopThreads)
            {
                SendOutstandingMessages();
                if (!shouldStopThreads) System.Threading.Thread.Sleep(16);
            }
            ZionComm.ZionFinishThread();
        }
        
        /// <summary>
        /// An async message keeps a reference to jsonDict until the sender thread serializes it. A
        /// synchronous send runs on the calling thread and can overtake messages already queued.
        /// </summary>
        public void SendMessage(string messageType, Dictionary<string, object> jsonDict, bool async)
        {
            if (async)
            {
                Message message = new Message();
                message.messageType = messageType;
                message.jsonDict = jsonDict;
                lock (_messageAsyncQueue)
                {
                    _messageAsyncQueue.Enqueue(message);
                }
            } else {
                SendMessageInternal(messageType, jsonDict);
            }
        }
        
        /// <summary>
        /// Parameters alternate key and value: ("params", dict) gives {"params": dict}. A
        /// non-string key throws InvalidCastException, an odd count throws
        /// IndexOutOfRangeException, and a repeated key keeps its last value.
        /// </summary>
        private void SendMessageOfTypeAndParamsHelper(string messageType, object[] parameters, bool async)
        {
            Dictionary<string, object> jsonDict = new Dictionary<string, object>();
            for (int i = 0; i < parameters.Length; i += 2)
            {
                jsonDict[(string)parameters[i]] = parameters[i+1];
            }
            ZionMessageCenter.Instance.SendMessage(messageType, jsonDict, async);
        }
        
        public void SendMessageOfTypeAndParamsAsync(string messageType, params object[] parameters)
        {
            SendMessageOfTypeAndParamsHelper(messageType, parameters, true);
        }
        
        public void SendMessageOfTypeAndParams(string messageType, params object[] parameters)
        {
            SendMessageOfTypeAndParamsHelper(messageType, parameters, false);
        }
        
        private string _testMessage = string.Empty;
        
        /// <summary>
        /// Only the latest type is kept; the next ProcessMessagesFromPlugin call invokes its
        /// handler with an empty dictionary.
        /// </summary>
        public void ReceiveTestMessage(string messageType)
        {
            _testMessage = messageType;
        }
        
        /// <summary>
        /// Works in two phases: it copies every available plugin string into the raw list, then
        /// deserializes each one. RemoveAt followed by --i keeps reading index 0. If stopping
        /// begins midway, the remaining strings stay in the list.
        /// </summary>
        private void ParseOutstandingMessages()
        {
            while (!shouldStopThreads && ZionComm.ZionCommNumAvailableMessagesFromPlugin() > 0)
            {
                NativeString nativeStr = NativeString.ReceiveFromPlugin();
                string jsonMessage = nativeStr.GetStringAndRelease();
                _unhandledMessages.Add(jsonMessage);
            }
            for (int i = 0; i < _unhandledMessages.Count; ++i)
            {
                if (!shouldStopThreads)
                {
                    // The "as" cast gives null for JSON that is not an object.
                    Dictionary<string, object> jsonDict = MiniJSON.Json.Deserialize(_unhandledMessages[i]) as Dictionary<string, object>;
                    lock (_unhandledParsedMessages)
                    {
                        _unhandledParsedMessages.Add(jsonDict);
                    }
                    _unhandledMessages.RemoveAt(i);
                    --i;
                }
            }
        }
        
        private void MessageParserJob()
        {
            while (!shouldStopThreads)
            {
                ParseOutstandingMessages();
                if (!shouldStopThreads) System.Threading.Thread.Sleep(33);
            }
            ZionComm.ZionFinishThread();
        }
        
        /// <summary>
        /// Walks the list by index under short locks, so the parser thread can append meanwhile.
        /// Count is rechecked on each pass, so new items are handled in the same call. For example,
        /// [A handled, B unhandled]: A is removed and i returns to 0, B is kept, then i=1 reaches
        /// Count=1 and the loop stops.
        /// </summary>
        public void ProcessMessagesFromPlugin()
        {
            for (int i = 0; ; ++i)
            {
                Dictionary<string, object> jsonDict = null;
                lock (_unhandledParsedMessages)
                {
                    if (i >= _unhandledParsedMessages.Count)
                        break;
                    jsonDict = _unhandledParsedMessages[i];
                }
                // Every message needs a string type key; without one this throws
                // KeyNotFoundException.
                string messageType = (string)jsonDict[ZionMessageFormat.MessageTypeKey];
                if (messageType == ZionMessageFormat.OnFetchComplete || messageType == ZionMessageFormat.OnFetchFailed) 
                {
                    awaitingFetch = false;
                }

                if (_messageHandlers.ContainsKey(messageType))
                {
                    HandleMessage handlerDelegate = _messageHandlers[messageType];
                    // Handlers run outside the lock, so the parser thread is not blocked while
                    // they work.
                    handlerDelegate(messageType, jsonDict);
                    
                    lock (_unhandledParsedMessages)
                    {
                        _unhandledParsedMessages.RemoveAt(i);
                        --i;
                    }
                }
                else if (discardUnhandledMessages)
                {
                    lock (_unhandledParsedMessages)
                    {
                        _unhandledParsedMessages.RemoveAt(i);
                        --i;
                    }
                }
            }
            
            // Runs after the plugin messages; the field is cleared before the handler is called.
            if (_testMessage.Length > 0)
            {
                string messageType = _testMessage;
                _testMessage = string.Empty;
                if (_messageHandlers.ContainsKey(messageType))
                {
                    HandleMessage handlerDelegate = _messageHandlers[messageType];
                    Dictionary<string, object> jsonDict = new Dictionary<string, object> ();
                    handlerDelegate(messageType, jsonDict);
                }
            }
        }
        
        /// <summary>
        /// Raw strings are handled by whichever path runs ParseOutstandingMessages. The parsed list
        /// is shared with the main thread and locked on itself.
        /// </summary>
        private List<string> _unhandledMessages = new List<string>();
        private List<Dictionary<string, object>> _unhandledParsedMessages = new List<Dictionary<string, object>>();
        
        private struct Message
        {
            public string messageType;
            public Dictionary<string, object> jsonDict;
        }
        
        /// <summary>
        /// Filled by SendMessage and drained by SendOutstandingMessages, locking on itself on both
        /// sides.
        /// </summary>
        private Queue<Message> _messageAsyncQueue = new Queue<Message>();
        private System.Threading.Thread sendMsgAsyncThread;
        private System.Threading.Thread msgParserThread;
        private volatile bool shouldStopThreads = false;

        /// <summary>
        /// Registered in Awake for OnAnnounceUserAgent; each field falls back to string.Empty.
        /// </summary>
        public void AnnounceUserAgent(string messageType, Dictionary<string, object> jsonDict)
        {
            this.userAgent = jsonDict.GetString(ZionMessageFormat.UserAgent, string.Empty);
            this.buildNumber = jsonDict.GetString(ZionMessageFormat.BuildNumber, string.Empty);
            this.deviceId = jsonDict.GetString(ZionMessageFormat.DisplayDeviceId, string.Empty);

        }
    }
}
