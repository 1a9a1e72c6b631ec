/*
 * Spawns named effect prefabs at a position. Awake maps each prefab name to its Effect settings.
 * Uncached effects are instantiated and destroyed after Lifetime, while cached ones are reused
 * from per-name lists of inactive objects and given a DeactivateAfter initialized with Lifetime.
 * Every spawned object is renamed with a counter suffix and recorded, so ClearEffects can look up
 * its Effect and deactivate or destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Effects manager instantiates specified objects and trigger direct effects.
/// A cache support is available for frequently used prefabs.
/// </summary>

[System.Serializable]
public class Effect
{
    public GameObject EffectPrefab;
    public bool IsCached;
    /// <summary>
    /// Seconds before an uncached instance is destroyed, or the value passed to
    /// DeactivateAfter.Init for a cached one.
    /// </summary>
    public float Lifetime;
}

public class EffectsManager : MonoBehaviour
{
    public static EffectsManager Instance = null;

    [SerializeField]
    private List<Effect> Effects = new List<Effect>();

    public List<Effect> GetEffectsEditor() { return Effects; }

    private Dictionary<string, Effect> EffectsMap = new Dictionary<string, Effect>();

    private Dictionary<string, List<GameObject>> EffectsCache = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// Static, so numbering continues across every EffectsManager; if the fifth effect spawned is
    /// "Spark" it is named "Spark_5".
    /// </summary>
    private static int m_UsedEffects = 0;
    private List<GameObject> m_kAllObjects = new List<GameObject>();

    void Awake()
    {
        Instance = this;

        // Keys are prefab names, and a duplicate name makes Add throw. The list is nulled
        // afterwards, so GetEffectsEditor returns null after Awake.
        for (int a = 0; a < Effects.Count; a++)
        {
            EffectsMap.Add(Effects[a].EffectPrefab.name, Effects[a]);
        }

        Effects.Clear();
        Effects = null;
    }



    public int GetTotalEffectsCount()
    {
        return EffectsMap.Count;
    }

    public int GetTotalCachedEffectsCount()
    {
        int rCount = 0;
        foreach (var kPair in EffectsCache)
        {
            // Counts every pooled object, active or not, including destroyed entries not yet
            // pruned.
            rCount += kPair.Value.Count;
        }

        return rCount;
    }

    /// <summary>
    /// Returns null for an unknown name. Otherwise the object is activated, renamed with the
    /// counter suffix and recorded for ClearEffects.
    /// </summary>
    public GameObject AddEffect(string strEffectName, Vector3 kPos)
    {
        Effect pRef = null;
        EffectsMap.TryGetValue(strEffectName, out pRef);

        if (pRef == null)
        {
            Debug.LogWarning("Effect " + strEffectName + " not found!");
            return null;
        }

        GameObject pObj = null;
        if (!pRef.IsCached)
        {
            pObj = Object.Instantiate(pRef.EffectPrefab, kPos , Quaternion.identity);
            Destroy(pObj, pRef.Lifetime);
        }
        else
        {
            pObj = GetFromCache(strEffectName, pRef , kPos);
            pObj.transform.position = kPos;
            DeactivateAfter deAct = pObj.GetComponent<DeactivateAfter>();
            if (deAct == null)
            {
                pObj.AddComponent<DeactivateAfter>().Init(pRef.Lifetime);
            }
            else
            {
                deAct.Init(pRef.Lifetime);
            }
        }

        pObj.SetActive(true);
        pObj.name = strEffectName + "_" + (++m_UsedEffects);

        m_kAllObjects.Add(pObj);

        return pObj;
    }

    public void ClearEffects()
    {
        for (int a = 0; a < m_kAllObjects.Count; a++)
        {
            var obj = m_kAllObjects[a];

            if (obj == null )
            {
                continue;
            }

            if (!obj.activeInHierarchy)
            {
                continue;
            }

            // The name is reduced at the last "_" through this helper to find the Effect; names
            // that then match no key are left alone.
            string name = GameUtils.GetSubstringBeforeLastOcurrenceOf(obj.name, "_");

            if (!EffectsMap.ContainsKey(name))
            {
                continue;
            }

            var effect = EffectsMap[name];
            Debug.LogWarning("claring efc " + effect.EffectPrefab.name);

            if (effect.IsCached)
            {
                obj.SetActive(false);
            }
            else
            {
                Destroy(obj);
            }
        }
        // The list is emptied even of the null, inactive or unknown objects that were skipped.
        m_kAllObjects.Clear();
    }

    /// <summary>
    /// Cached objects count as free while inactive. Destroyed entries are pruned with the index
    /// stepped back, and a new instance is added when none is free; a new object is active, so it
    /// is not handed out again until it deactivates.
    /// </summary>
    private GameObject GetFromCache(string strEffectName, Effect pRef, Vector3 kPos)
    {
        List<GameObject> refs = null;
        EffectsCache.TryGetValue(strEffectName, out refs);

        // effect never created
        if (refs == null)
        {
            GameObject cObj = Instantiate(pRef.EffectPrefab, kPos,Quaternion.identity);
            cObj.name = strEffectName;

            refs = new List<GameObject>();
            refs.Add(cObj);

            EffectsCache.Add(strEffectName, refs);
            return cObj;
        }

        // reuse effect from cache
        for (int a = 0; a < refs.Count; a++)
        {
            var obj = refs[a];
            if (obj == null)
            {
                Debug.LogWarning("removing dead object in cache");
                refs.Remove(obj);
                a--;
            }
            else
            {
                if (!obj.activeInHierarchy)
                {
                    return obj;
                }
            }
        }

        // instantiate new one and add to cache
        GameObject nObj = Instantiate(pRef.EffectPrefab, kPos , Quaternion.identity);
        nObj.name = strEffectName;
        refs.Add(nObj);
        return nObj;
    }
}
