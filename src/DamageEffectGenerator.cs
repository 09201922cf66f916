using UnityEngine;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;

public class DamageEffectGenerator : MonoBehaviour {
    /// <summary>
    /// Keyed by prefab name, so two prefabs in FXList sharing a name would share one pool.
    /// </summary>
    private Dictionary<string, List<GameObject>> FXPool = new Dictionary<string, List<GameObject>>();
    // SERIALIZED FIELDS
    
    [SerializeField]
    private List<GameObject> FXList;

    // PRIVATE FIELDS
    
    private RandomNoRepeat _randomizer;
    
    private const int MIN_GRAPHICS_LEVEL_FOR_EFFECT = 1;
    
    private void Start() {
        // Sized to FXList, so the list must be filled before Start; an empty list leaves nothing
        // to pick.
        _randomizer = new RandomNoRepeat(FXList.Count);
        Singleton<CombatManager>.instance.OnOpponentDamaged += OpponentHit;
        Singleton<GraphicsSettingsManager>.instance.OnQualityChanged += OnGraphicsQualityChanged;
    }
    
    private void OnDestroy() {
        Singleton<CombatManager>.instance.OnOpponentDamaged -= OpponentHit;
        Singleton<GraphicsSettingsManager>.instance.OnQualityChanged -= OnGraphicsQualityChanged;
    }

    public void OnGraphicsQualityChanged(int quality) {
        // If we don't have enough graphics power, destroy all the particles.
        if (quality < MIN_GRAPHICS_LEVEL_FOR_EFFECT) {
            foreach (var pair in FXPool) {
                for (int i = 0; i < pair.Value.Count; i++) {
                    Destroy(pair.Value[i]);
                }
            }
            
            FXPool.Clear();
        }
    }
    
    public void AnimateDamage() {
        GameObject randomEffect = FXList[_randomizer.GetNextValue()];

        // Find where this FX group lives in the pool.
        List<GameObject> effectPool = null;
        if (!FXPool.TryGetValue(randomEffect.name, out effectPool)) {
            effectPool = new List<GameObject>();
            FXPool[randomEffect.name] = effectPool;
        }

        // Try to find an inactive FX object in the pool.
        GameObject fxObject = null;
        for (int i = 0; i < effectPool.Count && fxObject == null; i++) {
            var obj = effectPool[i];
            // An effect is free once its object has deactivated itself after playing.
            if (!obj.gameObject.activeSelf) {
                fxObject = obj;
                fxObject.gameObject.SetActive(true);
                break;
            }
        }

        // If all of the FX are busy, make a new one.
        if (fxObject == null) {
            fxObject = Instantiate(randomEffect);
            effectPool.Add(fxObject);
        }

        fxObject.transform.SetParent(transform, false);
        // Random offset around a point 7 units above the parent, e.g. x in [-1,1], y in [5,9],
        // slightly in front on z.
        fxObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-1f,1f), 7f + UnityEngine.Random.Range(-2f,2f), -.2f);
        fxObject.GetComponent<ParticleSystem>().Play();
    }
    
    public void OpponentHit(double damage, bool wasSpecial) {
        // Only play the effect if we have enough graphics power.
        if (Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() >= MIN_GRAPHICS_LEVEL_FOR_EFFECT) {
            AnimateDamage();
        }
    }
}
