/*
 * Static helpers, mostly extension methods, for Unity transforms, particle systems, animation,
 * collections and reflection, plus a RichTextTag builder that wraps text in Unity rich-text
 * markup. The recursive helpers walk the transform hierarchy depth first from a node. DownloadFile
 * stores a version number per file in PlayerPrefs and a text copy under persistentDataPath. It
 * downloads, through a coroutine on the caller, only when the stored version is lower than the one
 * requested.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

// All of these are extension functions for general c/u3d types.

public static class GameUtils
{
    /// <summary>
    /// Returns name up to, but not including, the last splitString, or the whole name when there is
    /// no match; the separator _# is searched as _, e.g. ("Goblin_2", "_#") gives "Goblin".
    /// </summary>
    public static string GetSubstringBeforeLastOcurrenceOf(string name, string splitString)
    {
        if (splitString.Equals("_#"))
            splitString = "_";
        int lastIndexOfSplitString = name.LastIndexOf(splitString);
        if (lastIndexOfSplitString < 0)
        {
            return name;
        }
        return name.Substring(0, lastIndexOfSplitString);
    }

    /// <summary>
    /// Collects T from kNode and all its descendants, each parent before its children, including
    /// inactive objects, since childCount and GetChild ignore active state.
    /// </summary>
    public static T[] GetAllComponents<T>(this Transform kNode) where T : Component
    {
        List<T> aList = new List<T>();
        GetAllComponentsRecursive<T>(kNode, ref aList);
        return aList.ToArray();
    }

    /// <summary>
    /// A null node adds nothing; otherwise the node's own component comes first, then each child
    /// subtree in index order.
    /// </summary>
    private static void GetAllComponentsRecursive<T>(Transform kNode, ref List<T> aList) where T : Component
    {
        if (kNode != null)
        {
            T com = kNode.GetComponent<T>();
            if (com != null)
            {
                aList.Add(com);
            }
            int iChildCount = kNode.childCount;
            for (int i = 0; i < iChildCount; i++)
            {
                GetAllComponentsRecursive(kNode.GetChild(i), ref aList);
            }
        }
    }

    /// <summary>
    /// Builds a dot-separated path from the root down; e.g. child C of B under root A gives
    /// "A.B.C", and the leading dot added here is stripped at the end.
    /// </summary>
    public static string GetFullName(this Transform kLastChild)
    {
        string strTotalName = "." + kLastChild.name;
        GetFullNameRecursive(kLastChild, ref strTotalName);
        return strTotalName.Remove(0, 1);
    }

    /// <summary>
    /// Prepends each ancestor's name with a dot until a node without a parent is reached, then
    /// returns the accumulated string.
    /// </summary>
    public static string GetFullNameRecursive(Transform kNode, ref string strTotalName)
    {
        if (kNode != null)
        {
            Transform pParent = kNode.parent;
            if (pParent != null)
            {
                strTotalName = "." + pParent.name + strTotalName;
                return GetFullNameRecursive(pParent, ref strTotalName);
            }
        }
        return strTotalName;
    }

    /// <summary>
    /// Children are visited from last to first so the indices stay valid while DestroyImmediate
    /// removes them at once; Destroy defers removal to the end of the frame.
    /// </summary>
    public static void DestroyChildren(this Transform pTransform, bool bImmediate = true)
    {
        for (int j = pTransform.childCount - 1; j >= 0; j--)
        {
            if (bImmediate)
            {
                GameObject.DestroyImmediate(pTransform.GetChild(j).gameObject);
            }
            else
            {
                GameObject.Destroy(pTransform.GetChild(j).gameObject);
            }
        }
    }

    /// <summary>
    /// The cache key is the last URL segment, so URLs ending in the same filename share one cached
    /// file and version. A stored version below iVersion, or none (read as -1), starts a download;
    /// otherwise the text is read from disk and OnComplete runs synchronously.
    /// </summary>
    public static void DownloadFile(this MonoBehaviour pCaller, string url, Action<string> OnComplete, int iVersion)
    {
        string[] splitted = url.Split('/');
        string filename = splitted[splitted.Length - 1];
        int cachedVersion = PlayerPrefs.GetInt(filename, -1);
        Debug.Log("filename " + filename);
        if (cachedVersion < iVersion)
        {
            // The download runs as a coroutine on pCaller, so it stops if pCaller's GameObject is
            // deactivated or destroyed before it finishes.
            pCaller.StartCoroutine(DownloadTask(url, OnComplete, iVersion, filename));
        }
        else
        {
            Debug.Log("version " + iVersion + " is in cache");
            // The read throws if the file is gone while its PlayerPrefs entry remains.
            string data = System.IO.File.ReadAllText(Application.persistentDataPath + "/ " + filename);
            OnComplete(data);
        }
    }

    private static IEnumerator DownloadTask(string url, Action<string> OnComplete, int iVersion, string strFilename)
    {
        Debug.Log("Downloading from url ... " + url);
        WWW www = new WWW(url);
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return www;
        // a failed download is neither delivered nor cached, so a later call fetches it again
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }
        // OnComplete runs before the file write and the version store, so both happen only if the
        // callback returns without throwing.
        OnComplete(www.text);
        Debug.Log("Finished Downloading from url : " + url);
        System.IO.File.WriteAllText(Application.persistentDataPath + "/ " + strFilename, www.text);
        // With this version stored, later calls with the same or a lower iVersion read from disk.
        PlayerPrefs.SetInt(strFilename, iVersion);
    }

    public static void ClearParticles(this GameObject pObj, bool bDisableObject)
    {
        // Passing true includes inactive children, so hidden systems are also cleared; with
        // bDisableObject each system's own GameObject is deactivated, which can be pObj itself.
        ParticleSystem[] aParticles = pObj.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < aParticles.Length; i++)
        {
            {
                aParticles[i].Clear();
                if (bDisableObject)
                {
                    aParticles[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public static void StopParticles(this GameObject pObj)
    {
        ParticleSystem[] aParticles = pObj.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < aParticles.Length; i++)
        {
            {
                aParticles[i].Stop();
            }
        }
    }

    public static void PlayParticles(this GameObject pObj, bool bEnableObject)
    {
        // Each object is activated before Play so that systems on inactive objects can start.
        ParticleSystem[] aParticles = pObj.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < aParticles.Length; i++)
        {
            {
                if (bEnableObject)
                {
                    aParticles[i].gameObject.SetActive(true);
                }
                aParticles[i].Play();
            }
        }
    }

    public static void Reset(this Animation pAnim)
    {
        // Samples the default clip at time 0 onto the object, putting it in the first-frame pose;
        // pAnim.clip must be set.
        pAnim.clip.SampleAnimation(pAnim.gameObject, 0);
    }

    public static bool IsPlaying(this Animator pAnim, string strAnimName)
    {
        // Checks only the current state of layer 0 by name; during a transition this is still the
        // source state.
        return pAnim.GetCurrentAnimatorStateInfo(0).IsName(strAnimName);
    }

    /// <summary>
    /// Find checks direct children, or a slash path, first; otherwise each child subtree is
    /// searched fully in order, so a deep match in an earlier branch wins over a shallow one in a
    /// later branch.
    /// </summary>
    public static Transform FindChildRecursive(this Transform pNode, string strChildName)
    {
        Transform pResult = null;
        pResult = pNode.Find(strChildName);
        if (pResult == null)
        {
            int iChildcount = pNode.childCount;
            for (int i = 0; i < iChildcount; i++)
            {
                pResult = FindChildRecursive(pNode.GetChild(i), strChildName);
                if (pResult != null)
                {
                    return pResult;
                }
            }
        }
        return pResult;
    }

    public static void Shuffle<T>(this T[] array)
    {
        // In-place Fisher–Yates shuffle: each position from the end swaps with a random index at
        // or before it; the integer Range excludes its maximum, hence i + 1.
        for (int i = array.Length - 1; i > 0; --i)
        {
            int r = UnityEngine.Random.Range(0, i + 1);
            var tmp = array[i];
            array[i] = array[r];
            array[r] = tmp;
        }
    }

    /// <summary>
    /// Extension method for shuffling a List.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        // Same in-place Fisher–Yates shuffle as the array overload.
        int n = list.Count;
        for (int i = n - 1; i > 0; --i)
        {
            int r = UnityEngine.Random.Range(0, i + 1);
            var tmp = list[i];
            list[i] = list[r];
            list[r] = tmp;
        }
    }

    public static T Random<T>(this T[] aArray)
    {
        // Uniform pick; on an empty array Range returns 0 and the indexing throws.
        int iRandIndex = UnityEngine.Random.Range(0, aArray.Length);
        return aArray[iRandIndex];
    }

    public static T Random<T>(this List<T> aList)
    {
        int iRandIndex = UnityEngine.Random.Range(0, aList.Count);
        return aList[iRandIndex];
    }

    public static T Random<T>(this Enum eEnum)
    {

        // Draws one value uniformly from all values of T.
        Array values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }

    /// <summary>
    /// Hides every child, then shows one chosen uniformly; with no children, GetChild(0) throws.
    /// </summary>
    public static void ActivateRandomChild(this Transform pTransform)
    {
        int iChildCount = pTransform.childCount;

        for (int j = 0; j < iChildCount; j++)
        {
            pTransform.GetChild(j).gameObject.SetActive(false);
        }

        pTransform.GetChild(UnityEngine.Random.Range(0, iChildCount)).gameObject.SetActive(true);
    }

    /// <summary>
    /// Only a direct child or slash path is found; a missing name leaves pSelectedChild null, so
    /// SetActive throws after all the children were already hidden.
    /// </summary>
    public static Transform ActivateChild(this Transform pTransform, string strChildName)
    {
        int iChildCount = pTransform.childCount;
        Transform pSelectedChild = null;
        for (int j = 0; j < iChildCount; j++)
        {
            pTransform.GetChild(j).gameObject.SetActive(false);
        }
        pSelectedChild = pTransform.Find(strChildName);
        pSelectedChild.gameObject.SetActive(true);
        return pSelectedChild;
    }

    /// <summary>
    /// Returns a random child without changing any active state.
    /// </summary>
    public static Transform RandomChild(this Transform pTransform)
    {
        int iChildCount = pTransform.childCount;
        return pTransform.GetChild(UnityEngine.Random.Range(0, iChildCount));
    }

    public static void DeactivateChildren(this Transform pTransform)
    {
        if (pTransform == null) return;
        int iChildCount = pTransform.childCount;
        for (int j = 0; j < iChildCount; j++)
        {
            pTransform.GetChild(j).gameObject.SetActive(false);
        }
    }

    public static void Print<T>(this T[] aArray)
    {
        int iCount = aArray.Length;
        for (int j = 0; j < iCount; j++)
        {
            Debug.Log(aArray[j].ToString());
        }
    }

    /// <summary>
    /// Each item is cast to T while iterating, so an item of another type throws
    /// InvalidCastException.
    /// </summary>
    public static void Print<T>(this System.Collections.ICollection kCollection)
    {
        int iCount = kCollection.Count;
        foreach (T kItem in kCollection)
        {
            Debug.Log(kItem.ToString());
        }
    }

    /// <summary>
    /// Adds through the non-generic IList, so the element type is checked at run time; e.g. passing
    /// strings to a List&lt;int&gt; throws ArgumentException.
    /// </summary>
    public static void AddMultiple<T>(this System.Collections.IList aList, params T[] aParams)
    {
        int iCount = aParams.Length;
        for (int j = 0; j < iCount; j++)
        {
            aList.Add(aParams[j]);
        }
    }

    /// <summary>
    /// Reflects over the public properties of T, not of kObject's runtime type, so properties that
    /// exist only on a subclass are not logged; a null value prints as empty.
    /// </summary>
    public static void PrintProperties<T>(this object kObject)
    {
        if (kObject == null) return;
        PropertyInfo[] aPropInfos = typeof(T).GetProperties();
        Debug.Log("======================");
        foreach (PropertyInfo kInfo in aPropInfos)
        {
            string strPropName = kInfo.Name;
            string strPropValue = string.Empty + kInfo.GetValue(kObject, null);
            Debug.Log(strPropName + " = " + strPropValue);
        }
        Debug.Log("======================");
    }

    /// <summary>
    /// Copies every writable public property of T from kFrom onto kObject; when T is a struct, the
    /// caller's value is not changed, because kObject is passed by value.
    /// </summary>
    public static void CopyFrom<T>(this T kObject, ref T kFrom)
    {
        PropertyInfo[] aPropInfos = typeof(T).GetProperties();
        foreach (PropertyInfo kInfo in aPropInfos)
        {
            if (!kInfo.CanWrite)
                continue;
            string strPropName = kInfo.Name;
            object kToPropValue = kInfo.GetValue(kFrom, null);
            kInfo.SetValue(kObject, kToPropValue, null);
            Debug.Log("CopyFrom --> " + strPropName + " = " + kToPropValue);
        }
    }
}

/// <summary>
/// Describes one rich-text tag; the static factories create tags, and AddRichTextTags wraps text
/// with them.
/// </summary>
public class RichTextTag
{
    public enum TagTypes
    {
        Bold,
        Italic,
        Size,
        TextColor,
    }

    public TagTypes TagType;

    /// <summary>
    /// TextSize is read only for Size tags and ColorHex only for TextColor tags.
    /// </summary>
    public int TextSize;
    public string ColorHex;

    /// <summary>
    /// Opening tags are appended in order and closing tags prepended, so the nesting stays
    /// balanced; e.g. ("Hi", Bold(), Size(20)) gives
    /// &lt;b&gt;&lt;size=20&gt;Hi&lt;/size&gt;&lt;/b&gt;, and with no tags the text comes back
    /// unchanged.
    /// </summary>
    public static string AddRichTextTags(string strText, params RichTextTag[] aTags)
    {
        string strStartTags = string.Empty;
        string strEndTags = string.Empty;

        for (int i = 0, iCount = aTags.Length; i < iCount; ++i)
        {
            RichTextTag kTag = aTags[i];
            if (kTag.TagType == TagTypes.Bold)
            {
                strStartTags += "<b>";
                strEndTags = "</b>" + strEndTags;
            }
            else if (kTag.TagType == TagTypes.Italic)
            {
                strStartTags += "<i>";
                strEndTags = "</i>" + strEndTags;
            }
            else if (kTag.TagType == TagTypes.Size)
            {
                strStartTags += "<size=" + kTag.TextSize + ">";
                strEndTags = "</size>" + strEndTags;
            }
            else if (kTag.TagType == TagTypes.TextColor)
            {
                strStartTags += "<color=#" + kTag.ColorHex + ">";
                strEndTags = "</color>" + strEndTags;
            }
        }

        return strStartTags + strText + strEndTags;
    }

    public static RichTextTag Bold()
    {
        return new RichTextTag() { TagType = TagTypes.Bold };
    }

    public static RichTextTag Italic()
    {
        return new RichTextTag() { TagType = TagTypes.Italic };
    }

    public static RichTextTag Size(int iSize)
    {
        return new RichTextTag() { TagType = TagTypes.Size, TextSize = iSize };
    }

    public static RichTextTag Color(Color kColor)
    {
        // Stores the color as six hex digits, so alpha is dropped.
        return new RichTextTag() { TagType = TagTypes.TextColor, ColorHex = colorToHex(kColor) };
    }

    /// <summary>
    /// Color converts implicitly to Color32, and each channel from 0 to 255 is written as two
    /// uppercase hex digits; e.g. pure red gives FF0000.
    /// </summary>
    public static string colorToHex(Color32 color)
    {
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }
}
