// Stand-in for the Windows Core Audio API (device enumerator, endpoint volume, session manager and
// per-session simple volume), a Windows host with no counterpart here. The audio endpoints and their
// application sessions are kept in the state file $STANDIN_STATE/audio.json; volumes are Core
// Audio's scalars (0 to 1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace CoreAudio
{
    public class AudioLevel
    {
        public bool mute;
        public float volume;
    }

    public sealed class AudioSession : AudioLevel
    {
        public string name;
    }

    public sealed class AudioEndpoint : AudioLevel
    {
        public string name;
        /// <summary>"render" or "capture".</summary>
        public string flow;
        /// <summary>The roles it is the default endpoint for; none listed means every role.</summary>
        public string[] roles;
        public bool enabled = true;
        public List<AudioSession> sessions = new List<AudioSession>();
    }

    public sealed class AudioState
    {
        public List<AudioEndpoint> endpoints = new List<AudioEndpoint>();

        private static string FilePath { get { return Path.Combine(Environment.GetEnvironmentVariable("STANDIN_STATE") ?? ".", "audio.json"); } }

        public static AudioState Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<AudioState>(File.ReadAllText(FilePath)) : new AudioState();
        }

        public static void Change(Action<AudioState> change)
        {
            AudioState state = Load();
            change(state);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(state, Formatting.Indented));
        }
    }

    public sealed class MMDeviceEnumerator
    {
        private static readonly string[] Flows = { "render", "capture" };
        private static readonly string[] Roles = { "console", "multimedia", "communications" };
        private const int E_NOTFOUND = unchecked((int)0x80070490);

        /// <summary>The first enabled endpoint of that flow serving that role.</summary>
        public MMDevice GetDefaultAudioEndpoint(int dataFlow, int role)
        {
            AudioEndpoint endpoint = AudioState.Load().endpoints.FirstOrDefault(e => e.enabled && e.flow == Flows[dataFlow] &&
                                                                                   (e.roles == null || e.roles.Contains(Roles[role])));
            if (endpoint == null) { throw new COMException("Element not found.", E_NOTFOUND); }
            return new MMDevice(endpoint.name);
        }
    }

    public sealed class MMDevice
    {
        private readonly string _name;
        internal MMDevice(string name) { _name = name; }

        public AudioVolume EndpointVolume { get { return new AudioVolume(_name, -1); } }
        public int GetSessionCount() { return AudioState.Load().endpoints.First(e => e.name == _name).sessions.Count; }
        public AudioVolume GetSimpleAudioVolume(int session) { return new AudioVolume(_name, session); }
    }

    /// <summary>The volume of an endpoint, or of one of its sessions; each call reads or writes the state file.</summary>
    public sealed class AudioVolume
    {
        private readonly string _endpoint;
        private readonly int _session;
        internal AudioVolume(string endpoint, int session) { _endpoint = endpoint; _session = session; }

        private AudioLevel Find(AudioState state)
        {
            AudioEndpoint endpoint = state.endpoints.First(e => e.name == _endpoint);
            return _session < 0 ? endpoint : (AudioLevel)endpoint.sessions[_session];
        }

        public bool Mute
        {
            get { return Find(AudioState.Load()).mute; }
            set { AudioState.Change(state => Find(state).mute = value); }
        }

        public float MasterVolumeLevelScalar
        {
            get { return Find(AudioState.Load()).volume; }
            set { AudioState.Change(state => Find(state).volume = value); }
        }
    }
}
