/*
 * Two self-destroying effects: a puff that drifts at a fixed world velocity, swells, then shrinks
 * to nothing, and a streak that thins in x and y. Both rely on Init setting the lifetime and base
 * scale; without it life is 0 and the object is destroyed on its first Update.
 */
using UnityEngine;

// Клуб дыма: летит, растёт и тает (в мировых координатах)
public class FxPuff : MonoBehaviour
{
    Vector3 v, s0;
    float life, t;
    public bool billboard;   // всегда смотрит в камеру и вращается
    public float roll;

    public void Init(Vector3 velocity, float lifetime)
    {
        v = velocity; life = lifetime;
        s0 = transform.localScale;
    }

    void Update()
    {
        t += Time.deltaTime;
        transform.position += v * Time.deltaTime;
        if (billboard && Camera.main != null)
            transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(0f, 0f, roll + t * 40f);
        float a = Mathf.Clamp01(t / life);
        // At a = 0.5 the scale is 1.75 × 0.75 = 1.31 of the start, reaching zero at the end of
        // life.
        transform.localScale = s0 * (1f + a * 1.5f) * (1f - a * a);
        if (t >= life) Destroy(gameObject);
    }
}

// Трассер скорости: сужается и исчезает
public class FxStreak : MonoBehaviour
{
    Vector3 s0;
    float life, t;

    public void Init(float lifetime)
    {
        life = lifetime; s0 = transform.localScale;
    }

    void Update()
    {
        t += Time.deltaTime;
        float a = Mathf.Clamp01(t / life);
        float u = 1f - a;
        // Z keeps its original length while the width shrinks linearly.
        transform.localScale = new Vector3(s0.x * u, s0.y * u, s0.z);
        if (t >= life) Destroy(gameObject);
    }
}
