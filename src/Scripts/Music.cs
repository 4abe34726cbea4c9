using UnityEngine;

// Музыка финиша: клип Audio/sfx_end или, если его нет, короткий процедурный
// перелив (процедурные сэмплы можно заменить файлом без изменения кода).
public static class Music
{
    const int SR = 44100;
    static AudioClip finish;

    public static void PlayFinish()
    {
        var clip = Resources.Load<AudioClip>("Audio/sfx_end");
        if (clip == null) clip = finish != null ? finish : (finish = BuildFinish());
        var src = new GameObject("Music").AddComponent<AudioSource>();
        src.clip = clip; src.loop = false; src.playOnAwake = false; src.spatialBlend = 0f; src.volume = 0.5f;
        src.Play();
    }

    // до, ми, соль и до октавой выше, последняя нота тянется
    static AudioClip BuildFinish()
    {
        float[] notes = { 523.25f, 659.25f, 783.99f, 1046.5f };
        const float step = 0.18f, tail = 0.9f;
        int n = (int)(SR * (step * notes.Length + tail));
        float[] x = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)SR, s = 0f;
            for (int k = 0; k < notes.Length; k++)
            {
                float u = t - k * step;
                if (u < 0f) continue;
                float env = Mathf.Exp(-u * (k == notes.Length - 1 ? 2.5f : 6f));
                s += env * (Mathf.Sin(2 * Mathf.PI * notes[k] * u) + 0.3f * Mathf.Sin(4 * Mathf.PI * notes[k] * u));
            }
            x[i] = (float)System.Math.Tanh(s * 0.5f);
        }
        var c = AudioClip.Create("sfx_end", n, 1, SR, false);
        c.SetData(x, 0);
        return c;
    }
}
