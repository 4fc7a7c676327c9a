/*
 * Wraps the puzzle endpoints: searching, listing the user's own puzzles, fetching one puzzle,
 * adding, deleting and counting downloads. Each request passes a private callback to Rest.
 * Callbacks parse the JSON with JsonMapper and raise the matching event when it has subscribers,
 * or show a server-not-responding box that MessageBoxOKResponse closes. Search requests share a
 * queue of fetch sources, so each reply is tagged with the source it was requested for. The add
 * event keeps only one handler at a time.
 */
using Entities;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleProvider : MonoBehaviour
{
    public delegate void FetchPuzzlesResultMethod(IEnumerable<PuzzleExtended> puzzles, PuzzleFetchSource fetchSource);
    public delegate void AddPuzzleResultMethod(Response response);
    public delegate void FetchPuzzleResultMethod(Puzzle puzzle);
    public delegate void FetchPuzzlesByUserResultMethod(IEnumerable<Puzzle> puzzles);
    public delegate void DeletePuzzleResultMethod(Response Response);

    public Rest Rest;

    /// <summary>
    /// Holds one source per search still waiting for a reply, in the order the requests were sent.
    /// </summary>
    private Queue<PuzzleFetchSource> fetchSourceQueue;

    public event FetchPuzzlesResultMethod onFetchPuzzlesCallback;
    public event AddPuzzleResultMethod _onAddPuzzleCallback;
    public event AddPuzzleResultMethod onAddPuzzleCallback
    {
        // An add is ignored while a handler is attached, so a later subscriber is dropped until
        // the first one is removed. Remove is skipped when nothing is attached.
        add { if (_onAddPuzzleCallback == null) _onAddPuzzleCallback += value; }
        remove { if (_onAddPuzzleCallback != null) _onAddPuzzleCallback -= value; }
    }
    public event FetchPuzzleResultMethod onFetchPuzzleCallback;
    public event FetchPuzzlesByUserResultMethod onFetchPuzzlesByUserCallback;
    public event DeletePuzzleResultMethod onDeletePuzzleCallback;

    /// <summary>
    /// Creates the queue here so that FetchPuzzles can enqueue from its very first call.
    /// </summary>
    public PuzzleProvider()
    {
        fetchSourceQueue = new Queue<PuzzleFetchSource>();
    }

    public void FetchPuzzles(SearchSetting settings, PuzzleFetchSource fetchSource)
    {
        Debug.Log("Loading puzzles based on search settings");

        // The source is queued before the request goes out, and PuzzlesFetchCallback dequeues one
        // source per reply. If searches A and B are sent in that order, the first reply is tagged
        // A and the second B. So the pairing holds only when replies return in the order they were
        // sent.
        fetchSourceQueue.Enqueue(fetchSource);

        Dictionary<String, String> data = new Dictionary<string, string>();
        data.Add("OrderBy", settings.OrderBy);
        data.Add("PageIndex", settings.PageIndex.ToString());
        data.Add("PageSize", settings.PageSize.ToString());
        data.Add("SearchOrder", settings.SearchOrder.ToString());
        data.Add("SearchTerm", settings.SearchTerm);
        // OrderBy and SearchTerm are sent as they are; the paging, order and solved settings are
        // converted with ToString.
        data.Add("Solved", settings.Solved.ToString());

        SpinnerController.Show();
        Rest.POST("Puzzle/GetAll", data, PuzzlesFetchCallback);
    }

    private void PuzzlesFetchCallback(string response, bool success, bool loginRequired)
    {
        // The source is dequeued before success is checked, so a failed reply still uses up its
        // entry and later replies stay aligned.
        PuzzleFetchSource fetchSource = fetchSourceQueue.Dequeue();
        if (success)
        {
            List<PuzzleExtended> puzzles = JsonMapper.ToObject<List<PuzzleExtended>>(response);
            if (onFetchPuzzlesCallback != null)
            {
                onFetchPuzzlesCallback(puzzles, fetchSource);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }

        // The spinner is hidden after the event handlers have run, on both the success and the
        // failure path.
        SpinnerController.Hide();
    }

    public void FetchPuzzlesByUser()
    {
        SpinnerController.Show();
        Rest.GET("Puzzle/GetAllByUser", FetchPuzzlesByUserCallback);
    }

    private void FetchPuzzlesByUserCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            List<Puzzle> puzzles = JsonMapper.ToObject<List<Puzzle>>(response);
            if (onFetchPuzzlesByUserCallback != null)
            {
                onFetchPuzzlesByUserCallback(puzzles);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }
        // As with the search, the spinner opened by FetchPuzzlesByUser is hidden whichever branch
        // ran.
        SpinnerController.Hide();
    }

    /// <summary>
    /// Shared OK handler for every failure box in this class; it only closes the box.
    /// </summary>
    private void MessageBoxOKResponse(Assets.Scripts.MessageBoxIds id, Assets.Scripts.DialogResult result)
    {
        Assets.Scripts.MessageBoxController.Close();
    }

    public void AddPuzzle(string name, string data, string localPuzzleName)
    {
        Debug.Log("Adding new puzzle");

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("Name", name);
        dict.Add("Data", data);

        // No spinner is shown for this request, and the reply goes only to the single add handler.
        Rest.POST("Puzzle/Add", dict, AddPuzzleCallback);
    }

    private void AddPuzzleCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            Response addPuzzleResponse = JsonMapper.ToObject<Response>(response);
            if (_onAddPuzzleCallback != null)
            {
                _onAddPuzzleCallback(addPuzzleResponse);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    public void FetchPuzzle(int puzzleId)
    {
        Debug.Log("Fetching puzzle:" + puzzleId);
        // The id becomes part of the path, so puzzle 7 is fetched from Puzzle/Get/7.
        Rest.GET("Puzzle/Get/" + puzzleId, FetchPuzzleCallback);
    }

    private void FetchPuzzleCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            Puzzle puzzle = JsonMapper.ToObject<Puzzle>(response);
            if (onFetchPuzzleCallback != null)
            {
                onFetchPuzzleCallback(puzzle);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    public void AddPuzzleDownloadCount(int puzzleId)
    {
        Debug.Log("Adding puzzle download count for puzzle:" + puzzleId);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("PuzzleId", puzzleId.ToString());

        Rest.POST("Puzzle/AddDownloadCount", data, AddDownloadCountCallback);
    }

    private void AddDownloadCountCallback(string response, bool success, bool loginRequired)
    {
        // A success needs no handling here and this call has no event; only a failure is reported.
        if (!success)
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    public void DeletePuzzle(int puzzleId)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("PuzzleId", puzzleId.ToString());

        // Deletion sends the id in the posted form rather than in the path.
        Rest.POST("Puzzle/Delete", data, DeletePuzzleCallback);
    }

    private void DeletePuzzleCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            Response deletePuzzleResponse = JsonMapper.ToObject<Response>(response);
            if (onDeletePuzzleCallback != null)
            {
                onDeletePuzzleCallback(deletePuzzleResponse);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }
}
