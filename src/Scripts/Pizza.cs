using UnityEngine;

/// <summary>Вид адреса: дом с окном, окно сзади, балкон, корабль, большой корабль.</summary>
public enum TargetKind { Window, Rear, Balcony, Ship, Mega }

/// <summary>Промах: недолёт, перелёт или удар о дом и корпус.</summary>
public enum MissKind { Under, Over, Smash }

/// <summary>Корпус рядом с целью; цель убирает свои корпуса, когда заказ закрыт.</summary>
public class Hull : MonoBehaviour
{
}

/// <summary>
/// Пицца в полёте: парабола под лунной гравитацией в координатах курса
/// (x поперёк, y высота, z вдоль), по игровому времени, так что замедление
/// замедляет и её. Долетела до борта цели: попадание, перелёт или удар о стену;
/// упала на дорогу раньше: недолёт.
/// </summary>
public class Pizza : MonoBehaviour
{
    const float Life = 9f;        // горизонт AssistAim
    Vector3 p0, v;
    float t;

    Vector3 At(float time)
    {
        return new Vector3(p0.x + v.x * time, p0.y + v.y * time - GameManager.G * 0.5f * time * time, p0.z + v.z * time);
    }

    public void Init(Vector3 pos, Vector3 vel)
    {
        p0 = pos; v = vel; t = 0f;
        PizzaBox.Make().SetParent(transform, false);
        Place();
    }

    void Place()
    {
        var p = At(t);
        transform.position = Course.ToWorld(p);
        transform.rotation = Course.Rot(p.z) * Quaternion.Euler(0f, t * 540f, 0f);   // коробка крутится
    }

    void Update()
    {
        var gm = GameManager.I;
        if (gm == null) return;
        float t0 = t;
        t += Time.deltaTime;
        Place();
        var p = At(t);
        Target near = null;
        foreach (var tg in gm.Targets)
        {
            if (tg == null || tg.Resolved) continue;
            if (near == null || Mathf.Abs(tg.Pos.z - p.z) < Mathf.Abs(near.Pos.z - p.z)) near = tg;
            // борт цели: x пиццы доходит до x цели с её стороны дороги
            if (v.x * tg.Side <= 0f) continue;
            float tc = (tg.Pos.x - p0.x) / v.x;
            if (tc <= t0 || tc > t) continue;
            var pc = At(tc);
            if (pc.y <= 0f) break;
            float d = Vector3.Distance(pc, tg.Pos);
            gm.Pizzas.Remove(this);
            if (d <= tg.PerfectR) gm.PizzaHit(tg, true);
            else if (d <= tg.EdgeR) gm.PizzaHit(tg, false);
            else gm.PizzaMiss(tg, Strikes(tg, pc) ? MissKind.Smash : MissKind.Over);
            Destroy(gameObject);
            return;
        }
        if (p.y > 0f && t < Life) return;
        gm.Pizzas.Remove(this);
        if (near != null) gm.PizzaMiss(near, p.y <= 0f ? MissKind.Under : MissKind.Over);
        Destroy(gameObject);
    }

    // Удар о собственный корпус цели: дом или башня от земли до крыши, корабль по высоте корпуса.
    static bool Strikes(Target tg, Vector3 p)
    {
        float y = tg.Pos.y, halfW = 3.75f, lo = 0f, hi = y + 3.2f;
        if (tg.Def.kind == TargetKind.Ship) { halfW = 5f; lo = y - 1.8f; hi = y + 1.8f; }
        else if (tg.Def.kind == TargetKind.Mega) { halfW = 17f; lo = y - 11f; hi = y + 11f; }
        return Mathf.Abs(p.z - tg.Pos.z) <= halfW && p.y >= lo && p.y <= hi;
    }
}
