// Stand-in for the publisher's news and support plugin: the player's support id, the support
// team's responses (lists of product ids to grant; there are none unless a test queues one with
// QueueSupportResponse) and the more-games page, which is only logged.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class NoodleNewsClient
{
    private static readonly SortedDictionary<int, string> s_SupportResponses = new SortedDictionary<int, string>();
    private static int s_NextSupportResponseId = 0;

    // For tests only: queues a support response and returns its id.
    public static int QueueSupportResponse(string content)
    {
        int id = s_NextSupportResponseId++;
        s_SupportResponses.Add(id, content);
        return id;
    }

    public static void Reset()
    {
        s_SupportResponses.Clear();
        s_NextSupportResponseId = 0;
    }

    // The same for one user on one machine.
    public static string GetSupportIdentifier()
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
        return Convert.ToHexString(hash, 0, 4);
    }

    // The first response not yet acknowledged, or -1 when there is none.
    public static int GetSupportResponseId()
    {
        foreach (int id in s_SupportResponses.Keys)
        {
            return id;
        }
        return -1;
    }

    public static string GetSupportResponseContent(int id)
    {
        return s_SupportResponses[id];
    }

    public static void AcknowledgeSupportResponse(int id)
    {
        s_SupportResponses.Remove(id);
    }

    public static void ShowMoreGames()
    {
        Debug.Log("More games page opened");
    }
}
