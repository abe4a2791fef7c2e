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

        string newJson = "{\"array\":" + json + "}";
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
        return wrapper?.array ?? new T[0]; 
    }

    public static string ToJson<T>(T[] array, bool prettyPrint = false)
    {
        Wrapper<T> wrapper = new Wrapper<T> { array = array };
        string json = JsonUtility.ToJson(wrapper, prettyPrint);
        return json.Replace("{\"array\":", "").TrimEnd('}');
    }
}
