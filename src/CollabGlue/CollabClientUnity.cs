/*
 * Bridges the voice-chat client library into Unity. Per-speaker UnityIncomingVoice objects turn
 * 16-bit PCM frames into floats and pass them to Con, tagged with their SpeakerID. NewSpeexData
 * decodes Speex packets into a single looping AudioClip, which serves as a circular buffer played
 * from the main camera. Every roster or channel event goes through ChannelsChanged, which asks Con
 * to refresh its channel list.
 */
using System;
using UnityEngine;
using ColabClient;
using UnityEngine.UI;
using NSpeex;

class UnityCollabClient : CollabClient
{
    /// <summary>
    /// Created by CreateIVoice with Client set, so its methods can reach the owning client's Con.
    /// </summary>
    public class UnityIncomingVoice : IncomingVoice
    {
        public AudioClip CircularBuffer = null;
        public AudioSource CircularSource = null;
        public UnityCollabClient Client = null;

        int BufLen = 0;
        int LastWrite = 0;

        public override void NewVoiceData()
        {
            byte[] Data = GetFrameBytes();
            // Each sample takes two bytes, so a 640-byte frame yields 320 floats.
            int Length = Data.Length / 2;
            int i = 0;
            float[] FOut = new float[Length];
            for (; i < Length; i++)
            {
                // Dividing by 32768 maps the Int16 range -32768..32767 onto -1.0 to just under
                // 1.0.
                FOut[i] = ((float)BitConverter.ToInt16(Data, i * 2)) / 32768.0f;
            }

            // Send the float data on, tagged with the SpeakerID
            Client.Con.BufferAudioData(FOut, LastWrite, SpeakerID);
        }

        public override void StartSpeaking()
        {
            Debug.Log("Someone has started speaking!");
        }

        void OnAudioRead(float[] data)
        {
            byte[] Data = GetFrameBytes();
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (float)BitConverter.ToInt32(Data, i * 2) / 32768f;
            }
        }

        public override void StopSpeaking()
        {
            Debug.Log("Someone has stopped speaking!");
            Client.Con.StopSpeaking(SpeakerID);
        }

    }

    private SpeexDecoder Decoder = null;
    private short[] DecodeBuffer = new short[1048576];

    private AudioSource ASrc = null;
    private AudioClip AC;
    private int LastWrite = 0;
    /// <summary>
    /// Length of the circular buffer in samples, used both as the clip length and as the wrap
    /// modulus.
    /// </summary>
    private const int AudioLoopPoint = 441000;

    public void ChangeGroup(int GroupID)
    {
    }

    public void UpdateList()
    {
    }

    public override void ChannelsChanged()
    {
        Debug.Log("The channel list has changed!");
        Con.UpdateChannelList();
    }

    private static BandMode GetBandMode(int sampleRate)
    {
        BandMode mode = BandMode.Narrow;
        if (sampleRate <= 8000)
        {
            mode = BandMode.Narrow;
        }
        else if (sampleRate <= 16000)
        {
            mode = BandMode.Wide;
        }
        else
        {
            mode = BandMode.UltraWide;
        }
        return mode;
    }

    public override void NewSpeexData(byte[] buffer, int offset, ulong Sequence)
    {
        Debug.LogError("NEWSPEEXDATA");
        System.Random R = new System.Random();

        #region // Setup

        if (Decoder == null)
        {
            // 44100 is above 16000, so this always picks UltraWide.
            BandMode Mode = GetBandMode(44100);
            Decoder = new SpeexDecoder(Mode, true);
        }

        #endregion

        #region // Decode The Data
        // Decoded samples start at index 0 of DecodeBuffer, and the return value is the sample
        // count.
        int BufLen = Decoder.Decode(buffer, offset, buffer.Length - offset, DecodeBuffer, 0, false);
        #endregion

        #region // Setup the AudioClip's Circular Buffer
        if (AC == null)
        {
            // Create a new clip
            AC = AudioClip.Create("Incoming Audio", AudioLoopPoint, 1, Decoder.SampleRate, false);
        }
        #endregion

        #region // Buffer The Decoded Data
            
        float[] FOut = new float[BufLen];
        for (int i = 0; i < BufLen; i++)
        {
            FOut[i] = ((float)DecodeBuffer[i]) / 32767f;
        }

        Debug.Log("Writing out a total of " + BufLen + " bytes to the audio sample.");

        if (ASrc == null)
        {
            // With no AudioSource yet, nothing is playing, so writing starts at the clip's
            // beginning.
            LastWrite = 0;
        }
        else
        {
            // Distance of the write position ahead of the play head, modulo the loop. Adding
            // AudioLoopPoint keeps the dividend non-negative. For example, LastWrite 100 and
            // timeSamples 440000 give 1100.
            int Ahead = (LastWrite - ASrc.timeSamples + AudioLoopPoint) % AudioLoopPoint;
            // Less than 1024 ahead, or more than half a loop ahead (the play head has passed the
            // writer), moves writing to 1024 samples past the play head.
            if (Ahead < 1024 || Ahead > AudioLoopPoint / 2)
            {
                LastWrite = (ASrc.timeSamples + 1024) % AudioLoopPoint;
            }
        }

        if (LastWrite + BufLen > AudioLoopPoint)
        {
            Debug.Log("Forget this!");
            AC.SetData(FOut, LastWrite);   // SetData wraps past the clip's end
        }
        else
        {
            AC.SetData(FOut, LastWrite);
        }
        // Advances with wraparound: 440800 + 400 gives 200.
        LastWrite = (LastWrite + BufLen) % AudioLoopPoint;
        if (ASrc == null)
        {
            // The source is created only after the first write, so the clip already holds data
            // when playback starts.
            ASrc = Camera.main.gameObject.AddComponent<AudioSource>();
            if (ASrc != null)
            {
                ASrc.loop = true;
                ASrc.clip = AC;
                ASrc.Play();
            }
        }
        #endregion
    }

    #region // CollabClient Event Handlers
    public override void Connected(int Sess)
    {
        Con.HasConnected();
        base.Connected(Sess);
    }

    public override void UsersChanged()
    {
        ChannelsChanged();
    }

    public override void UserStateChanged(CollabClient.User U)
    {
        ChannelsChanged();
    }

    public override void ChannelAdded(CollabClient.Channel C)
    {
        ChannelsChanged();
    }

    public override void UserAdded(CollabClient.User U)
    {
        ChannelsChanged();
    }

    public override void ChannelRemoved(CollabClient.Channel C)
    {
        ChannelsChanged();
    }

    public override void UserRemoved(CollabClient.User U)
    {
        ChannelsChanged();
    }

    public override void NewTextMessage(string Msg, uint From, bool IsPrivate)
    {
        // Con is taken from the singleton if it has not been set yet.
        if (Con == null) Con = CollabConnection.Instance;
        Con.TextMessageArrived(Msg, (int)From, IsPrivate);
    }
    
    public override IncomingVoice CreateIVoice()
    {
        return new UnityIncomingVoice() {Client=this};
    }
    #endregion
}
