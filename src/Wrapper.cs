using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic list wrapper for serializing and deserializing List<T>
/// Otherwise cannot deserialize raw JSONs consisting lists
/// </summary>
[Serializable]
public class Wrapper<T>
{
    /// <summary>
    /// The field name is the JSON key, so it must stay "list".
    /// </summary>
    public List<T> list;
    public Wrapper(List<T> list)
    {
        this.list = list;
    }

    /// <summary>
    /// raw must be a JSON array. It is wrapped in an object because JsonUtility cannot parse a
    /// top-level array.
    /// </summary>
    public static List<T> DeserializeRawJsonList(string raw)
    {
        return JsonUtility.FromJson<Wrapper<T>>("{ \"list\" : " + raw + "}").list;
    }

    public static string WrapAndSerializeRawList(List<T> list)
    {
        return JsonUtility.ToJson(new Wrapper<T>(list));
    }

    public static List<T> DeserializeWrappedList(string wrapped)
    {
        // Null or empty input returns null, not an empty list.
        return string.IsNullOrEmpty(wrapped) ? null : JsonUtility.FromJson<Wrapper<T>>(wrapped).list;
    }
}
