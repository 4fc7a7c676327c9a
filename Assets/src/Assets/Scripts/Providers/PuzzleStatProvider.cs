/*
 * Sends puzzle results to the server and fetches per-puzzle and attempted-puzzle statistics. Each
 * request method calls Rest with its matching callback. That callback parses the JSON with
 * JsonMapper and raises the related event, or shows a server-not-responding box on failure. The
 * detail event holds only one subscriber at a time, while the other events are ordinary multicast
 * events.
 */
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Providers
{
    public class PuzzleStatProvider : MonoBehaviour
    {
        public delegate void AddPuzzleStatResultMethod(GenericResponse<PuzzleReward> response);
        public delegate void GetPuzzleStatDetailResultMethod(PuzzleStatDetail puzzleStatDetail);
        public delegate void GetSolvedPuzzleStatsResultMethod(List<PuzzleStat> puzzleStats);

        public Rest Rest;

        public event AddPuzzleStatResultMethod onAddPuzzleStatCallback;

        /// <summary>
        /// Backing delegate for the detail event; GetPuzzleStatDetailCallback invokes this field
        /// directly.
        /// </summary>
        private event GetPuzzleStatDetailResultMethod _onGetPuzzleStatDetailCallback;
        public event GetPuzzleStatDetailResultMethod onGetPuzzleStatDetailCallback
        {
            // An add is ignored while a handler is attached, so only the first subscriber receives
            // details until it unsubscribes. Remove does nothing when no handler is set.
            add { if (_onGetPuzzleStatDetailCallback == null) _onGetPuzzleStatDetailCallback += value; }
            remove { if (_onGetPuzzleStatDetailCallback != null) _onGetPuzzleStatDetailCallback -= value; }
        }

        public event GetSolvedPuzzleStatsResultMethod onGetSolvedPuzzleStatsCallback;

        public void AddPuzzleStat(int puzzleId, bool solved, decimal points)
        {
            Debug.Log("Add puzzle stat for puzzle:" + puzzleId);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("PuzzleId", puzzleId.ToString());
            // bool.ToString sends True or False with a capital first letter.
            data.Add("Solved", solved.ToString());
            // The points value goes out under the key Rank through decimal.ToString, so the
            // current culture decides the decimal separator.
            data.Add("Rank", points.ToString());

            Rest.POST("PuzzleStat/Add", data, AddPuzzleStatCallback);
        }

        public void AddPuzzleStatCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                GenericResponse<PuzzleReward> puzzleStatResponse = JsonMapper.ToObject<GenericResponse<PuzzleReward>>(response);
                if (onAddPuzzleStatCallback != null)
                {
                    onAddPuzzleStatCallback(puzzleStatResponse);
                }
            }
            else
            {
                Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, (id, result) =>
                {
                    Assets.Scripts.MessageBoxController.Close();
                });
            }
        }

        public void GetPuzzleStatDetail(int puzzleId)
        {
            Debug.Log("Getting puzzle stat detail for puzzle:" + puzzleId);
            // The id is appended to the path, so puzzle 42 is requested as PuzzleStat/Get/42.
            Rest.GET("PuzzleStat/Get/" + puzzleId, GetPuzzleStatDetailCallback);
        }

        public void GetPuzzleStatDetailCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                // A successful call with a null body is passed on as a null detail, so the
                // listener receives null rather than a parsed object.
                if (response == null)
                {
                    if (_onGetPuzzleStatDetailCallback != null)
                    {
                        _onGetPuzzleStatDetailCallback(null);
                    }
                }
                else
                {
                    PuzzleStatDetail puzzleStat = JsonMapper.ToObject<PuzzleStatDetail>(response);
                    if (_onGetPuzzleStatDetailCallback != null)
                    {
                        _onGetPuzzleStatDetailCallback(puzzleStat);
                    }
                }
            }
            else
            {
                Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, (id, result) =>
                {
                    Assets.Scripts.MessageBoxController.Close();
                });
            }
        }

        public void GetAttemptedPuzzleStats()
        {
            Rest.GET("PuzzleStat/GetAttempted", GetAttemptedPuzzleStatsCallback);
        }

        public void GetAttemptedPuzzleStatsCallback(string response, bool success, bool loginRequired)
        {
            // Login-required only produces a log line; handling still continues by the success
            // flag below.
            if (loginRequired)
            {
                Debug.Log("User needs to log in");
            }

            if (success)
            {
                List<PuzzleStat> puzzleStats = JsonMapper.ToObject<List<PuzzleStat>>(response);
                if (onGetSolvedPuzzleStatsCallback != null)
                {
                    // Attempted stats are delivered through the event named for solved stats.
                    onGetSolvedPuzzleStatsCallback(puzzleStats);
                }
            }
            else
            {
                Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, (id, result) =>
                {
                    Assets.Scripts.MessageBoxController.Close();
                });
            }
        }
    }
}
