/*
 * Fills one row of the high score list, either from a friend's dictionary plus the shared scores
 * and pictures in GameData, or from the player's own data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HighScoreEntry : MonoBehaviour
{

    public Text m_place;

    public Renderer m_profilePic;

    public Text m_name;

    public Text m_highScore;


    /// <summary>
    /// entryObj must be a Dictionary&lt;string, object&gt; with string "first_name" and "id"
    /// values, and GameData.scores must hold that id, or the casts and lookups throw. The picture
    /// is hidden when no texture is cached for the id.
    /// </summary>
    public void SetupInfo(int rank, object entryObj)
    {

        Dictionary<string, object> friend = (Dictionary<string, object>)entryObj;
        Debug.Log("\n\n\n\n DBG: Printing crap\n");
        foreach (KeyValuePair<string, object> pair in friend)
        {
            Debug.Log("\nDBG: " + pair.Key.ToString() + ", " + pair.Value.GetType().ToString() + "\n");
        }

        m_place.text = rank.ToString() + ".";
        Debug.Log("DBG: Trying to get entry [first_name]");
        m_name.text = ((string)friend["first_name"]);
        m_highScore.text = GameData.scores[(string)friend["id"]].ToString();

        Debug.Log("DBG: Trying to get user[id]");
        Texture newTexture;
        if (GameData.FriendImages.TryGetValue((string)friend["id"], out newTexture))
        {
            m_profilePic.material.mainTexture = newTexture;
        }
        else
        {
            m_profilePic.enabled = false;
        }

        Debug.Log("\nDBG: UpdateInfo called and run\n");

    }

    public void SetupForPlayer()
    {
        m_profilePic.material.mainTexture = GameData.fbUserTexture;
        m_name.text = GameData.fbUserName;

        m_highScore.text = GameData.highScore.ToString();
        // Re-enables the picture, which SetupInfo or HighScoresList.HideScores may have turned
        // off.
        m_profilePic.enabled = true;
    }
}
