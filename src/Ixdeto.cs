/*
 * Static helpers for other code: distances and directions measured on the y axis alone or on the
 * x-z plane, yaw-only facing, an in-place shuffle, text encodings for lists and objects, and
 * number and timer formatting.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using FirestormIDSystem;
using TMPro;
using System.Linq;

public static class Ixdeto
{
    /// <summary>
    /// Only y is kept, so the result is the absolute height difference: y values of 2 and 5 give 3.
    /// </summary>
    public static float GetVerticalDistance(Vector3 v1, Vector3 v2)
    {
        return Vector3.Distance(new Vector3(0, v1.y, 0), new Vector3(0, v2.y, 0));
    }

    /// <summary>
    /// Drops y, so (0,0,0) and (3,9,4) give 5.
    /// </summary>
    public static float GetHorizontalDistance(Vector3 v1, Vector3 v2)
    {
        return Vector3.Distance(new Vector3(v1.x, 0, v1.z), new Vector3(v2.x, 0, v2.z));
    }

    /// <summary>
    /// Compares the vectors as given; the result is unsigned, from 0 to 180 degrees.
    /// </summary>
    public static float GetHorizontalAngle(Vector3 direction, Vector3 sourceForward)
    {
        return Vector3.Angle(direction, sourceForward);
    }

    #region Conversion Operations
    public static Vector3 GetHorizontalDirectionVector(Transform v1, Transform v2)
    {
        return (new Vector3(v1.position.x, 0, v1.position.z) - new Vector3(v2.position.x, 0, v2.position.z));
    }

    /// <summary>
    /// Points from v2 to v1 with y set to zero; the length is not normalized.
    /// </summary>
    public static Vector3 GetHorizontalDirectionVector(Vector3 v1, Vector3 v2)
    {
        return (new Vector3(v1.x, 0, v1.z) - new Vector3(v2.x, 0, v2.z));
    }
    #endregion

    public static void MakeTransformLookAtTarget(Transform source, Transform target)
    {
        // Because the direction is flattened, the source turns about the vertical axis only.
        source.rotation = Quaternion.LookRotation(GetHorizontalDirectionVector(target.position, source.position));
    }

    public static void MakeTransformLookAtTarget(Transform source, Transform target, float height)
    {
        source.rotation = Quaternion.LookRotation(GetHorizontalDirectionVector((target.position + (Vector3.up * height)), source.position));
    }

    public static void Shuffle<T>(List<T> inputList)
    {
        for (int i = 0; i < inputList.Count; i++)
        {
            T temp = inputList[i];
            // Random.Range with ints excludes the upper bound, so index i swaps with a pick from i
            // to the last element, itself included. This is a Fisher–Yates shuffle done in place.
            int randomIndex = UnityEngine.Random.Range(i, inputList.Count);
            inputList[i] = inputList[randomIndex];
            inputList[randomIndex] = temp;
        }
    }

    #region Stringify And Decode
    /// <summary>
    /// Relies on JsonUtility, so only the fields Unity serializes appear in the text.
    /// </summary>
    public static string Stringify<T>(T obj)
    {
       return JsonUtility.ToJson(obj);
    }

    public static T DecodeString<T>(string code)
    {
        return JsonUtility.FromJson<T>(code);
    }

    /// <summary>
    /// Joins with "|": [3, 15, 7] gives "3|15|7", and an empty list gives "".
    /// </summary>
    public static string StringifyListInt(List<int> all)
    {
        if (all.Count == 0)
        {
            return "";
        }

        string s = all[0].ToString();

        for (int i = 1; i < all.Count; i++)
        {
            s += "|" + all[i].ToString();
        }

        return s;
    }

    public static List<int> DecodeStringListInt(string code)
    {
        string[] points = code.Split("|");

        List<int> output = new List<int>();

        for (int i = 0; i < points.Length; i++)
        {
            // Pieces that are not integers are skipped, so "3||7" decodes to [3, 7].
            if (int.TryParse(points[i], out int res))
            {
                output.Add(res);
            }
        }

        return output;
    }

    /// <summary>
    /// Items are not escaped, so an item that contains "|" splits into several items when decoded.
    /// </summary>
    public static string StringifyListString(List<string> all)
    {
        if (all.Count == 0)
        {
            return "";
        }

        string s = all[0];

        for (int i = 1; i < all.Count; i++)
        {
            s += "|" + all[i];
        }

        return s;
    }

    public static List<string> DecodeStringListString(string code)
    {
        string[] points = code.Split("|");

        return points.ToList();
    }

    public static string StringifyListEnum<T>(List<T> list)
    where T : struct, Enum
    {
        // Joins enum names with commas; a null list gives an empty string.
        return list == null ? string.Empty : string.Join(",", list.Select(x => x.ToString()));
    }

    public static List<T> DecodeStringListEnum<T>(string encodedList)
        where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(encodedList))
        {
            return new List<T>();
        }
        // Each piece is trimmed, and any piece that Enum.TryParse rejects is dropped, so unknown
        // names vanish without an error.
        return encodedList
            .Split(',')
            .Select(x => Enum.TryParse(x.Trim(), out T item) ? (T?)item : null)
            .Where(x => x.HasValue)
            .Select(x => x.Value)
            .ToList();
    }
    #endregion

    public static string GetLargeMoneyNumber(int number)
    {
        // Groups digits by three with spaces, e.g. 1234567 gives "1 234 567"; smaller numbers keep
        // the unused spaces, so zero gives "  ".
        return string.Format("{0:### ### ###}", number);
    }

    public static string TimerFormat(float cTime)
    {
        // Fractions are cut off first: 125.9 becomes 125, which gives 2 minutes and 5 seconds,
        // "02:05". Minutes are not capped, so 3600 gives "60:00".
        int t = (int)cTime;
        float minutes = Mathf.Floor(t / 60);
        float seconds = Mathf.RoundToInt(t % 60);
        string minutesText = "00";
        string secondsText = "00";

        if (seconds < 10)
        {
            secondsText = "0" + seconds.ToString();
        }
        else
        {
            secondsText = seconds.ToString();
        }

        if (minutes < 10)
        {
            minutesText = "0" + minutes.ToString();
        }
        else
        {
            minutesText = minutes.ToString();
        }

        return minutesText + ":" + secondsText;
    }

    public static void ToDoReminder(string message)
    {
        Debug.LogError("Need Implementation : " + message);
    }

    public static CardID GetCardID(string cardName)
    {
        // Loads from a Resources folder at Cards/<cardName>; Unity returns null when no CardID
        // asset is there.
        return Resources.Load<CardID>("Cards/" + cardName);
    }
}
