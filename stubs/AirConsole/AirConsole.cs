// Stand-in for the AirConsole platform and its Unity plugin (NDream.AirConsole). Phones are
// controllers that the host connects, disconnects and sends messages from; the screen is device 0.
// It keeps the shared custom device state, the messages sent to each phone, and persistent data
// in memory. Premium ("AirConsole Hero") is always unpaid unless a test's own HostMakePremium call
// says otherwise. Ads end unshown. Callbacks for requests come on a later frame, from Update.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NDream.AirConsole
{
    public delegate void OnReady(string code);
    public delegate void OnMessage(int deviceId, JToken data);
    public delegate void OnConnect(int deviceId);
    public delegate void OnDisconnect(int deviceId);
    public delegate void OnAdShow();
    public delegate void OnAdComplete(bool adWasShown);
    public delegate void OnCustomDeviceStateChange(int deviceId, JToken customData);
    public delegate void OnDeviceStateChange(int deviceId, JToken data);
    public delegate void OnDeviceProfileChange(int deviceId);
    public delegate void OnPremium(int deviceId);
    public delegate void OnPersistentDataLoaded(JToken data);
    public delegate void OnPersistentDataStored(string uid);

    public class AirConsole : UnityEngine.MonoBehaviour
    {
        public static AirConsole instance;

        public event OnReady onReady;
        public event OnMessage onMessage;
        public event OnConnect onConnect;
        public event OnDisconnect onDisconnect;
        public event OnAdShow onAdShow;
        public event OnAdComplete onAdComplete;
#pragma warning disable CS0067 // phones set no custom state and edit no profile here: never raised
        public event OnCustomDeviceStateChange onCustomDeviceStateChange;
        public event OnDeviceProfileChange onDeviceProfileChange;
#pragma warning restore CS0067
        public event OnDeviceStateChange onDeviceStateChange;
        public event OnPremium onPremium;
        public event OnPersistentDataLoaded onPersistentDataLoaded;
        public event OnPersistentDataStored onPersistentDataStored;

        /// <summary>Host only: every Message the game sends, with the receiving device id.</summary>
        public event Action<int, JToken> HostMessageSent;

        private bool ready;
        private readonly List<int> controllers = new List<int>();           // connection order
        private readonly Dictionary<int, string> nicknames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> uids = new Dictionary<int, string>();
        private readonly Dictionary<int, JToken> customStates = new Dictionary<int, JToken>();
        private readonly Dictionary<int, List<JToken>> messagesTo = new Dictionary<int, List<JToken>>();
        private readonly Dictionary<string, JObject> persistentData = new Dictionary<string, JObject>();
        private readonly List<int> premium = new List<int>();
        private bool persistentDataHeld;
        // Deferred callbacks: queued ones become due at the next Update and run at the one after,
        // so they always come on a later frame than the call that queued them.
        private List<Action> queued = new List<Action>();
        private List<Action> due = new List<Action>();

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            List<Action> run = due;
            due = queued;
            queued = new List<Action>();
            foreach (Action a in run)
                a();
        }

        // Each handler runs in its own try/catch: an exception is logged and the others still run.
        private static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null)
                return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try { call((T)d); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        // ---- Game-facing API ----

        public bool IsAirConsoleUnityPluginReady() { return ready; }

        public List<int> GetControllerDeviceIds() { return new List<int>(controllers); }

        /// <summary>The first connected controller, or 0 (the screen) when no phone is connected.</summary>
        public int GetMasterControllerDeviceId() { return controllers.Count > 0 ? controllers[0] : 0; }

        /// <summary>The nickname the device connected with (kept after it leaves), "" if never seen.</summary>
        public string GetNickname(int deviceId)
        {
            string name;
            return nicknames.TryGetValue(deviceId, out name) ? name : "";
        }

        /// <summary>Stable per device id; -1 and 0 give the screen's UID.</summary>
        public string GetUID(int deviceId)
        {
            if (deviceId < 0)
                deviceId = 0;
            string uid;
            return uids.TryGetValue(deviceId, out uid) ? uid : "uid-" + deviceId;
        }

        /// <summary>A placeholder address; the engine's WWW gives a blank texture for it.</summary>
        public string GetProfilePicture(int deviceId, int size = 64)
        {
            return "https://profile-picture.invalid/" + GetUID(deviceId) + "?size=" + size;
        }

        /// <summary>Stores the screen's (device 0) state; the same object is handed back.</summary>
        public void SetCustomDeviceState(object data)
        {
            customStates[0] = data == null ? null : data as JToken ?? JToken.FromObject(data);
        }

        public JToken GetCustomDeviceState(int deviceId = 0)
        {
            JToken state;
            return customStates.TryGetValue(deviceId, out state) ? state : null;
        }

        public void Message(int to, object data)
        {
            JToken token = data == null ? JValue.CreateNull() : data is JToken t ? t.DeepClone() : JToken.FromObject(data);
            if (!messagesTo.ContainsKey(to))
                messagesTo[to] = new List<JToken>();
            messagesTo[to].Add(token);
            Raise(HostMessageSent, h => h(to, token));
        }

        /// <summary>Answers onPersistentDataLoaded on a later frame: { uid: { key: value } } per uid.</summary>
        public void RequestPersistentData(List<string> uidList)
        {
            List<string> requested = new List<string>(uidList);
            queued.Add(() =>
            {
                JObject answer = new JObject();
                foreach (string uid in persistentDataHeld ? new List<string>() : requested)
                {
                    JObject stored;
                    answer[uid] = persistentData.TryGetValue(uid, out stored) ? stored.DeepClone() : new JObject();
                }
                Raise(onPersistentDataLoaded, h => h(answer));
            });
        }

        public void StorePersistentData(string key, JToken value, string uid)
        {
            if (!persistentData.ContainsKey(uid))
                persistentData[uid] = new JObject();
            persistentData[uid][key] = value == null ? JValue.CreateNull() : value.DeepClone();
            queued.Add(() => Raise(onPersistentDataStored, h => h(uid)));
        }

        /// <summary>True only for a connected device a test made premium with HostMakePremium.</summary>
        public bool IsPremium(int deviceId)
        {
            return premium.Contains(deviceId) && controllers.Contains(deviceId);
        }

        public List<int> GetPremiumDeviceIds()
        {
            return controllers.FindAll(id => premium.Contains(id));
        }

        /// <summary>No ad is shown: onAdShow now, onAdComplete(false) on a later frame.</summary>
        public void ShowAd()
        {
            Raise(onAdShow, h => h());
            queued.Add(() => Raise(onAdComplete, h => h(false)));
        }

        // ---- Host-only API (the example and tests act as the platform and the phones) ----

        public void HostReady(string code = "screen")
        {
            ready = true;
            Raise(onReady, h => h(code));
        }

        public void HostConnect(int deviceId, string nickname, string uid = null)
        {
            nicknames[deviceId] = nickname;
            if (uid != null)
                uids[deviceId] = uid;
            if (!controllers.Contains(deviceId))
                controllers.Add(deviceId);
            JToken state = new JObject { { "uid", GetUID(deviceId) }, { "nickname", nickname }, { "custom", GetCustomDeviceState(deviceId) } };
            Raise(onConnect, h => h(deviceId));
            Raise(onDeviceStateChange, h => h(deviceId, state));
        }

        /// <summary>Removes the phone; when it was the master, the next connected one becomes master.</summary>
        public void HostDisconnect(int deviceId)
        {
            if (!controllers.Remove(deviceId))
                return;
            Raise(onDisconnect, h => h(deviceId));
            Raise(onDeviceStateChange, h => h(deviceId, null));
        }

        public void HostMessage(int fromDeviceId, string json)
        {
            JToken data = JToken.Parse(json);
            Raise(onMessage, h => h(fromDeviceId, data));
        }

        /// <summary>Tests only: the device has bought premium; raises onPremium(deviceId).</summary>
        public void HostMakePremium(int deviceId)
        {
            if (!premium.Contains(deviceId))
                premium.Add(deviceId);
            Raise(onPremium, h => h(deviceId));
        }

        /// <summary>While held, answers to persistent-data requests hold no uid (the server was not reached).</summary>
        public void HostHoldPersistentData(bool hold) { persistentDataHeld = hold; }

        public List<JToken> HostMessagesTo(int deviceId)
        {
            List<JToken> sent;
            return messagesTo.TryGetValue(deviceId, out sent) ? new List<JToken>(sent) : new List<JToken>();
        }
    }
}
