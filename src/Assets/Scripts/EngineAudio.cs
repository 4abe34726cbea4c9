/*
 * Plays a start clip and a looping engine hum on two non-spatial AudioSources, preferring
 * Resources clips and otherwise synthesising them. Callers set On and Speed01 and call StartEngine
 * or SkipStart. Each frame, Update ramps the loop volume toward a target and derives the pitch
 * from Speed01 and Time.timeScale.
 */
using UnityEngine;

// Звук двигателя: стартовый клип и ровный вой мотора из нескольких гармоник
// без высоких частот, с питчем и громкостью по скорости.
public class EngineAudio : MonoBehaviour
{
    public bool On;          // двигатель заведён (после гашения старта)
    public float Speed01;    // 0 на старте… 1 на финишной скорости — питч и громкость

    AudioSource start, loop;
    AudioClip startClip;
    /// <summary>
    /// This is the loop volume as it moves toward its target; it is kept separate from loop.volume
    /// so the ramp has its own state.
    /// </summary>
    float vol;
    const int SR = 44100;

    void Awake()
    {
        // A clip found in Resources wins, and synthesis only runs when the load returns null.
        startClip = Resources.Load<AudioClip>("Audio/engine_start");
        if (startClip == null) startClip = BuildStart();
        var loopClip = Resources.Load<AudioClip>("Audio/engine_loop");
        if (loopClip == null) loopClip = BuildLoop();
        start = gameObject.AddComponent<AudioSource>();
        start.clip = startClip; start.playOnAwake = false; start.spatialBlend = 0f; start.volume = 0.40f;
        loop = gameObject.AddComponent<AudioSource>();
        loop.clip = loopClip; loop.loop = true; loop.playOnAwake = false; loop.spatialBlend = 0f; loop.volume = 0f;
    }

    public void StartEngine() { start.Stop(); start.Play(); }

    /// <summary>
    /// Jumps straight to the idle level 0.13, skipping the fade-in as well as the start clip.
    /// </summary>
    public void SkipStart() { start.Stop(); vol = 0.13f; }

    void Update()
    {
        bool starting = start.isPlaying;
        // The loop fades in only once the start clip has stopped or is within its last 0.7 s, so
        // the two overlap. The target runs from 0.13 at Speed01 0 to 0.25 at 1.
        float target = On && (!starting || start.time > startClip.length - 0.7f) ? 0.13f + 0.12f * Speed01 : 0f;
        // The ramp moves 1.4 per unscaled second, so going from 0 to 0.13 takes about 0.09 s.
        vol = Mathf.MoveTowards(vol, target, 1.4f * Time.unscaledDeltaTime);
        loop.volume = vol;
        // питч проседает вслед за замедленным timeScale
        float slow = Mathf.Lerp(0.8f, 1f, Mathf.InverseLerp(0.25f, 1f, Time.timeScale));
        // Pitch runs from 0.85 at Speed01 0 to 2.15 at 1, before the slow-motion factor.
        loop.pitch = (0.85f + 1.30f * Speed01) * slow;
        if (vol > 0.001f && !loop.isPlaying) loop.Play();
        // Pausing instead of stopping keeps the loop position for when it resumes.
        if (vol <= 0.001f && loop.isPlaying) loop.Pause();
    }

    void OnDestroy() { AudioListener.pause = false; }

    /// <summary>
    /// Keeps phase accumulators in [0, 1): 1.25 becomes 0.25 and -0.25 becomes 0.75.
    /// </summary>
    static float Wrap(float x) => x - Mathf.Floor(x);

    // ---------- процедурные сэмплы (можно заменить файлами без изменения кода) ----------

    static AudioClip BuildStart()
    {
        // мигающее зажигание до 1.9с; три сухих щелчка; затем раскрутка
        // и остывающее рычание до конца клипа.
        int n = (int)(SR * 3.8f);
        // The clip holds 3.8 s of mono samples, which is 167580 at 44100 Hz.
        float[] x = new float[n];
        // The fixed seed makes the noise the same on every build.
        var rnd = new System.Random(11);
        float pA = 0f, phHum = 0f, lp = 0f;
        float[] hits = { 0.55f, 1.15f, 1.65f };
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)SR;
            float noise = (float)rnd.NextDouble() * 2f - 1f;
            float s = 0f;
            // мигание зажигания (0..1.9с)
            if (t < 1.9f)
            {
                // The blink rate rises from 6 Hz to 10.75 Hz by 1.9 s. Squaring the raised sine
                // makes the pulses narrower.
                float r = 6f + t * 2.5f;
                float gate = Mathf.Pow(0.5f + 0.5f * Mathf.Sin(2 * Mathf.PI * r * t), 2f);
                // Adding frequency/SR each sample gives a saw at 70 + 25t Hz.
                pA = Wrap(pA + (70f + 25f * t) / SR);
                float cyc = pA * 2 - 1;   // нарастающая пила ~70–117 Гц
                // Gate2 fades the blinking out over 1.6 to 1.9 s.
                float gate2 = t < 1.60f ? 1f : Mathf.Clamp01((1.9f - t) / 0.3f);
                s += (0.26f * cyc + 0.10f * noise) * gate * gate2;
            }
            // сухие щелчки
            foreach (float h in hits)
            {
                float dt = t - h;
                // Each click lasts 0.25 s and decays as exp(-22 dt), down to about 0.11 after 0.1
                // s.
                if (dt > 0f && dt < 0.25f)
                {
                    float env = Mathf.Exp(-dt * 22f);
                    s += env * (0.45f * Mathf.Sin(2 * Mathf.PI * 62f * dt) + 0.12f * noise);
                }
            }
            // раскрутка и холостой ход (с 1.85с)
            float u = t - 1.85f;
            if (u > 0f)
            {
                float rpm;
                // Rpm is used directly as the fundamental in Hz. It climbs 30 to 120 in 0.25 s,
                // falls to 60 by 0.70 s, then settles toward 55.
                if (u < 0.25f) rpm = Mathf.Lerp(30f, 120f, u / 0.25f);
                else if (u < 0.70f) rpm = Mathf.Lerp(120f, 60f, (u - 0.25f) / 0.45f);
                else rpm = 55f + 5f * Mathf.Exp(-(u - 0.70f) * 3f);
                phHum = Wrap(phHum + rpm / SR);
                float hum = 0f;
                for (int k = 1; k <= 7; k++) hum += Mathf.Sin(2 * Mathf.PI * k * phHum) / Mathf.Pow(k, 1.1f);
                float env = Mathf.Clamp01(u / 0.15f) * (0.45f + 0.30f * Mathf.Clamp01(rpm / 120f));
                // Fades to zero over the last 0.5 s so the clip ends silent.
                float ttl = Mathf.Clamp01((3.8f - t) / 0.5f);
                s += (hum * 0.35f + noise * 0.04f) * env * ttl;
            }
            // A one-pole low-pass with coefficient 0.45 dulls the highs, and tanh then soft-clips
            // the output into (-1, 1).
            lp += (s - lp) * 0.45f;
            x[i] = (float)System.Math.Tanh(lp * 1.3f);
        }
        var c = AudioClip.Create("engine_start", n, 1, SR, false);
        c.SetData(x, 0);
        return c;
    }

    static AudioClip BuildLoop()
    {
        // ровный мотор: 8 гармоник 55 Гц, вибрация 11 Гц
        // и тихий тон 880 Гц с пульсацией 3 Гц
        float[] x = new float[SR];
        // The loop is exactly one second long. 55 Hz and its harmonics, 11 Hz, 880 Hz and 3 Hz all
        // complete whole cycles in that time, so the wrap point does not click.
        for (int i = 0; i < SR; i++)
        {
            float t = i / (float)SR;
            float s = 0f;
            for (int k = 1; k <= 8; k++)
                s += Mathf.Sin(2 * Mathf.PI * 55f * k * t + k * 0.7f) / Mathf.Pow(k, 1.05f);
            s *= 0.38f * (1f + 0.18f * Mathf.Sin(2 * Mathf.PI * 11f * t));
            s += 0.05f * Mathf.Sin(2 * Mathf.PI * 880f * t) * (0.5f + 0.5f * Mathf.Sin(2 * Mathf.PI * 3f * t));
            x[i] = (float)System.Math.Tanh(s * 1.4f);
        }
        var c = AudioClip.Create("engine_loop", SR, 1, SR, false);
        c.SetData(x, 0);
        return c;
    }
}
