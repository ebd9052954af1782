/*
 * Plays startup, running and shutdown audio or animations on this object as a shared property
 * turns on and off. Start links the property, adds an AudioSource if none is assigned, and starts
 * the looping running clip when the property is already on. PropertyUpdated reacts only to on/off
 * transitions and sets State. Update polls State each frame to chain the next clip, or to disable
 * the source once a clip or animation has ended.
 */
using UnityEngine;

public class AudioActiveWhen : MonoBehaviour, ISharedPropertyUser {
    /// <summary>
    /// Holds the last on/off result, so PropertyUpdated acts only when it changes and ignores
    /// repeated values.
    /// </summary>
    private bool WasActive;
    public AudioClip StartupSound;
    public AudioClip ShutdownSound;
    public AudioClip RunningSound;
    public Animation StartupAnim;
    public Animation ShutdownAnim;
    public string PropertyName;
    public string OnValue;
    public AudioSource SoundSource;

    private SharedProperty Prop;

    private AnimationState WaitingState;

    /// <summary>
    /// 0 is idle, 1 is startup clip playing, 2 is shutdown clip playing, 10 is waiting on the
    /// startup animation, and 11 is waiting on the shutdown animation.
    /// </summary>
    private int State = 0;

    // Start is called before the first frame update
    void Start() {
        Prop = InteractionSystem.Depend(gameObject, this, PropertyName);
        if (SoundSource == null) {
            SoundSource = gameObject.AddComponent<AudioSource>();
        }
        // The property counts as on when its value equals OnValue, or when OnValue is "*" and the
        // value is anything but "0"; for example, OnValue "*" with value "3" is on.
        if (Prop.Value == OnValue || (OnValue == "*" && Prop.Value != "0")) {
            WasActive = true;
            SoundSource.clip = RunningSound;
            SoundSource.loop = true;
            if (RunningSound != null) {
                SoundSource.Play();
            }
        } else {
            // When the property starts off, the source stays disabled until a transition to on
            // re-enables it.
            SoundSource.enabled = false;
        }
    }

    // Update is called once per frame
    void Update() {
        switch (State) {
            case 1:
                // Once the one-shot startup clip ends, this switches to the looping running clip;
                // State stays 1, but the loop keeps isPlaying true, so this branch does not replay
                // it.
                if (!SoundSource.isPlaying) {
                    SoundSource.loop = true;
                    SoundSource.clip = RunningSound;
                    SoundSource.Play();

                }
                break;
            case 2:
                if (!SoundSource.isPlaying) {
                    SoundSource.enabled = false;
                }
                break;
            case 10:
                // Waits for the animation's normalizedTime to read 0, then starts the running loop
                // and returns to idle.
                if (WaitingState.normalizedTime == 0 && RunningSound != null) {
                    SoundSource.enabled = true;
                    SoundSource.loop = true;
                    SoundSource.clip = RunningSound;
                    SoundSource.Play();
                    State = 0;
                }
                break;
            case 11:
                if (WaitingState.normalizedTime == 0) {
                    SoundSource.enabled = false;
                }
                break;
        }
    }

    public void PropertyUpdated() {
        if (Prop.Value == OnValue || (OnValue == "*" && Prop.Value != "0")) {
            if (!WasActive) {
                WasActive = true;
                // A startup sound takes priority and returns early, so StartupAnim is not played
                // in that case; Update case 1 follows it with the running clip.
                if (StartupSound != null) {
                    State = 1;
                    SoundSource.enabled = true;
                    SoundSource.loop = false;
                    SoundSource.clip = StartupSound;
                    SoundSource.Play();
                    return;
                } else {
                    if (RunningSound != null) {
                        SoundSource.enabled = true;
                        SoundSource.loop = true;
                        SoundSource.clip = RunningSound;
                        SoundSource.Play();
                        State = 0;
                    }
                }
                if (StartupAnim != null) {
                    GetComponent<Animation>().Play(StartupAnim.name);
                    State = 10;
                    WaitingState = GetComponent<Animation>()[StartupAnim.name];
                    // Starting the animation off 0 keeps Update case 10's check for 0 from passing
                    // at once.
                    WaitingState.normalizedTime = 0.01f;
                }
            }
        } else {
            if (WasActive) {
                WasActive = false;
                // A shutdown sound takes priority over ShutdownAnim; Update case 2 disables the
                // source once the sound finishes.
                if (ShutdownSound != null) {
                    SoundSource.Stop();
                    SoundSource.clip = ShutdownSound;
                    SoundSource.loop = false;
                    SoundSource.Play();
                    State = 2;
                } else {
                    if (ShutdownAnim != null) {
                        GetComponent<Animation>().Play(ShutdownAnim.name);
                        WaitingState = GetComponent<Animation>()[ShutdownAnim.name];
                        WaitingState.normalizedTime = 0.01f;
                        State = 11;
                    } else {
                        // With neither a shutdown sound nor a shutdown animation, the source ends
                        // up disabled and State returns to idle.
                        if (RunningSound != null) {
                            SoundSource.loop = false;
                            SoundSource.Play();
                            SoundSource.enabled = false;
                            State = 0;
                        }
                    }
                }
            }
        }
    }
}
