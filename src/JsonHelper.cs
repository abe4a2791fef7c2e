/*
 * Lets Unity's JsonUtility, which needs an object at the top level, read and write bare JSON
 * arrays. getJsonArray wraps the text in an object before parsing; ToJson serialises the wrapper
 * and cuts the array back out.
 */
using UnityEngine;

public class JsonHelper
{
    [System.Serializable]
    private class Wrapper<T>
    {
        public T[] array;
    }

    public static T[] getJsonArray<T>(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new T[0]; 
        }

        // "[1,2]" becomes {"array":[1,2]}; the key must equal the Wrapper field name.
        string newJson = "{\"array\":" + json + "}";
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
        return wrapper?.array ?? new T[0]; 
    }

    public static string ToJson<T>(T[] array, bool prettyPrint = false)
    {
        Wrapper<T> wrapper = new Wrapper<T> { array = array };
        string json = JsonUtility.ToJson(wrapper, prettyPrint);
        // The array stands between the wrapper's first ':' and last '}', with or without prettyPrint's spaces
        int start = json.IndexOf(':') + 1;
        return json.Substring(start, json.LastIndexOf('}') - start).Trim();
    }
}
