/*
 * Takes the song named by this item's first child text and finds which playlists contain it. It
 * reads the playlist index and each per-playlist track file from persistent storage, then lists
 * the matching playlist names in a PresentIist panel. Start caches the song name and finds the
 * panel, including inactive ones, so getList must run after Start. Both the index and the track
 * files are parsed with JsonHelper into the nested structs.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayListTrack : MonoBehaviour
{
    public string songName;
    public PresentIist presentList;
    public TextMeshProUGUI  showListtxt;
    private string folderpath;
    private List<string> inList = new List<string>();
    public Songs[] list;
    public string[] songNames;
    private string showList;

    [System.Serializable]
    public struct PlayLists
    {
        public string playlist;
        public int plID;
        public string time;
    }

    [System.Serializable]
    public struct Songs
    {
        public string Song;
    }

    private void Start()
    {
        songName = GetComponentInChildren<TextMeshProUGUI>().text;
        presentList = FindObjectOfType<PresentIist>(true);
    }

    public void getList()
    {
        showList = "";
        inList.Clear();
        folderpath = Application.persistentDataPath;

        string fileName = folderpath + "/Playlists/playlists.txt";
        string playlistsJson;
        StreamReader playlistText = new StreamReader(fileName);
        playlistsJson = playlistText.ReadToEnd();

        {
            FileInfo fileInfo = new FileInfo(fileName);
            // Clears the read-only flag on the index file while its reader is still open.
            fileInfo.IsReadOnly = false;
        }

        playlistText.Close();

        PlayLists[] lists = JsonHelper.getJsonArray<PlayLists>(playlistsJson);

        foreach (PlayLists playlist in lists)
        {
            folderpath = Application.persistentDataPath;
            fileName = folderpath + "/Playlists/playlist-" + playlist.plID + ".txt";
            
            StreamReader plTracks = new StreamReader(fileName);
            string tracksJson = plTracks.ReadToEnd();
            plTracks.Close();

            list = JsonHelper.getJsonArray<Songs>(tracksJson);

            foreach (Songs song in list)
            {
                // If one playlist holds the song several times, its name is added once per match.
                if(song.Song == songName)
                {
                    inList.Add(playlist.playlist);
                }
            }
            
        }
        presentList.gameObject.SetActive(true);

        if(inList.Count > 0)
        {
            showList = $"<b>{songName}:</b> \n";
            foreach(string itm in inList)
            {
                showList = showList + $"• {itm} \n";
            }
        }
        else
        {
            // With no matches, the panel shows the song name followed by a not-in-any-list
            // message.
            showList = $"{songName}\n is not in any list";
        }

        presentList.listText.text = showList;
    }
}
