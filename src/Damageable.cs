/*
 * Base component for objects that take damage. It holds per-origin sensitivity flags and a chain
 * of SetDamage overloads that all end in the six-argument version. That version does nothing here,
 * and subclasses such as WaterBombRobot override it. MaterialRim is a coroutine that pulses a
 * material's _RimPower with a fading sine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class Damageable : PausableMonoBehaviour
{
    public bool stoneSensitive = true;
    public bool arrowSensitive = true;
    public bool regenFruitSensitive = true;
    public bool magneticArrowSensitive = true;
    public bool bombSensitive = true;
    public bool robotLaserSensitive = true;
    public bool defaultSensitive = true;

    /// <summary>
    /// Every origin must match exactly except magneticArrow, which matches any origin containing
    /// that text. Unmatched origins use defaultSensitive, and a null origin throws at the Contains
    /// call.
    /// </summary>
    public virtual bool IsSensitive(string origin)
    {
        if (origin == "stone")
        {
            return stoneSensitive;
        }
        else if (origin == "arrow")
        {
            return arrowSensitive;
        }
        else if (origin == "regenFruit")
        {
            return regenFruitSensitive;
        }
        else if (origin.Contains("magneticArrow"))
        {
            return magneticArrowSensitive;
        }
        else if (origin == "bomb")
        {
            return bombSensitive;
        }
        else if (origin == "robotLaser")
        {
            return robotLaserSensitive;
        }
        else
        {
            return defaultSensitive;
        }
    }

    public virtual void SetDamage(float d, Vector3 speed)
    {
        // Fills in hit number -1 and an Unknown projectile type. WaterBombRobot treats -1 as a new
        // hit every time.
        SetDamage(d, speed, -1, string.Empty, Projectile.ProjectileType.Unknown);
    }

    public virtual void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t)
    {
        SetDamage(d, speed, hit, origin, t, null);
    }

    public virtual void SetDamage(float d, Vector3 speed, int hit, string origin, Projectile.ProjectileType t, Collider c)
    {
        
    }

    public IEnumerator MaterialRim(Material mat, float amplitude, float duration, float period)
    {
        float t;
        float timeStart = Time.time;
        while ((t = Time.time - timeStart) < duration)
        {
            // The sine is mapped to 0..amplitude, then scaled by an envelope falling linearly from
            // amplitude at the start to 0 at duration. With amplitude 2 and duration 1, the
            // envelope at t = 0.5 is 1, so f ranges 0..2.
            float f = (Mathf.Sin(t * 2 * Mathf.PI / period) + 1);
            f *= amplitude * 0.5f;
            f *= -t * amplitude / duration + amplitude;
            mat.SetFloat("_RimPower", f);
            yield return null;
        }
        // Resets the rim so it does not stay at the last pulsed value.
        mat.SetFloat("_RimPower", 0);
    }





}
