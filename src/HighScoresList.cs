/*
 * Builds a ranked friends leaderboard around the player's own row. LoadScores sorts
 * GameData.scores, clones the player row for each friend and slots the player in by rank, while
 * HideScores resets the row to a placeholder. PurgeScores removes earlier clones so repeated loads
 * do not stack rows. The login and invite buttons forward to FaceBookManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HighScoresList : MonoBehaviour
{

    [SerializeField]
    HighScoreEntry playerEntry;

    [SerializeField]
    GameObject inviteFriend;
    [SerializeField]
    GameObject highScoreEntryPrefab;

    public void LoadScores()
    {
        playerEntry.SetupForPlayer();
        List<object> friends = GameData.fbFriends;

        Debug.Log("DBG: LoadScores called -- friends.count = " + friends.Count);

        if (friends.Count > 0)
        {
            PurgeScores();

            List<KeyValuePair<string, int>> scores = new List<KeyValuePair<string, int>>(GameData.scores);

            // Compares b to a, so the list is sorted descending and rank 1 is the highest score.
            scores.Sort((KeyValuePair<string, int> a, KeyValuePair<string, int> b) => b.Value.CompareTo(a.Value));

            int rank = 1;

            Debug.Log("DBG: Sorted score kvp");
            foreach (KeyValuePair<string, int> pair in scores)
            {
                Debug.Log("\nDBG: key: " + pair.Key + " , Value: " + pair.Value);

                // Ids that are not friends take no rank unless they are the player's. With me at
                // 500, friend A at 800 and friend B at 300, A gets 1, the player row gets 2 and
                // moves below A, and B's clone gets 3 after it.
                object friend = GameData.GetFriend(pair.Key);

                if (friend == null)
                {
                    if (pair.Key == GameData.fbUserId)
                    {
                        playerEntry.m_place.text = "" + rank++ + ".";
                        playerEntry.transform.SetAsLastSibling();
                    }

                    continue;
                }
                // Clones the player row under the same parent so friend rows share its layout.
                // Each clone is added as the last child, keeping sibling order equal to rank.
                HighScoreEntry newEntry = Instantiate(playerEntry, playerEntry.transform.parent);
                newEntry.SetupInfo(rank++, friend);
            }

            // With more than 7 friends the invite row is hidden; otherwise it is shown below every
            // ranked row.
            if (friends.Count > 7)
            {
                inviteFriend.SetActive(false);
            }
            else
            {
                inviteFriend.SetActive(true);
                inviteFriend.transform.SetAsLastSibling();
            }
        }
        else
        {
            Debug.Log("DBG: No friends, just you :(");
            inviteFriend.SetActive(true);
            // The player row is labelled first here without any purge, since no friend rows are
            // built on this path.
            playerEntry.m_place.text = "1.";
        }
    }


    public void HideScores()
    {
        inviteFriend.SetActive(false);
        playerEntry.m_profilePic.enabled = false;
        // Placeholder shown while scores are hidden; only the high score stays real.
        playerEntry.m_name.text = "Me";
        playerEntry.m_place.text = "?";
        playerEntry.m_highScore.text = GameData.highScore.ToString();

        PurgeScores();
    }

    /// <summary>
    /// Removes all HighScoreEntrys except playerEntry
    /// </summary>
    public void PurgeScores()
    {
        Debug.Log("DBG: Purging Scores");

        // GetComponentsInChildren skips inactive children, so only active rows are removed.
        // Destroy takes effect after the current frame.
        HighScoreEntry[] entries = GetComponentsInChildren<HighScoreEntry>();
        foreach (HighScoreEntry entry in entries)
        {
            if (entry != playerEntry)
            {
                Destroy(entry.gameObject);
            }
        }
    }

    public void LoginPressed()
    {
        FaceBookManager.Instance().OnLoginClick();
    }

    public void InviteFriendPressed()
    {
        FaceBookManager.Instance().OnChallengeClicked();
    }
}
