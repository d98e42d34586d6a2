/*
 * Drives a demo UI with a button and progress bar for each entry in bundles. The first click
 * starts loading that bundle through BundleManager, and later clicks on a successfully loaded
 * entry spawn its first prefab. tasks is kept parallel to bundles by index, and the event handlers
 * find their row by looking up the task in that list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class MobileExample : MonoBehaviour
{
    public List<string> bundles;
    public bool cache;

    public List<BundleLoader.Task> tasks;

    void Awake()
    {
        tasks = new List<BundleLoader.Task>();
        // Null slots mark bundles not yet requested.
        for (int i = 0; i < bundles.Count; i++) tasks.Add(null);
    }

    public void OnLoadClick(int p_id)
    {
        // A click while the slot's task is still loading falls through and replaces it with a new
        // task. The old task's events then find no index and are ignored.
        if (tasks[p_id] != null && tasks[p_id].completed)
        {
            BundleLoader.Task task = tasks[p_id];
            if (task.hasError) return;
            if (task.prefabs.Count <= 0) return;

            GameObject obj = GameObject.Instantiate(task.prefabs[0]);
            // Spawns at a random point within 2 units on X and Z.
            obj.transform.position = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f));

            return;
        }

        string url = bundles[p_id];

        tasks[p_id] = 
            BundleManager.instance.Load(url,
                delegate(BundleLoader.Task p_task)
                {
                    OnProgress(p_task);
                    // On the final event, OnComplete runs after OnProgress, so the bar ends reset
                    // to 0.
                    if (p_task.completed) OnComplete(p_task);
                },
                cache
            );
    }

    public void OnProgress(BundleLoader.Task p_task)
    {
        int id = tasks.IndexOf(p_task);
        if (id < 0) return;

        SetProgressFill(id, p_task.progress);
    }

    public void OnComplete(BundleLoader.Task p_task)
    {
        int id = tasks.IndexOf(p_task);
        if (id < 0) return;

        SetProgressFill(id, 0);

        Color colour = p_task.hasError ? Color.red : Color.green;
        SetButtonColor(id, colour);
    }

    public void SetProgressFill(int p_id, float p_progress)
    {
        Transform fill_trans = 
            transform
                .FindChild("ui")
                .FindChild("bundles")
                    .GetChild(p_id);

        fill_trans = fill_trans.FindChild("bar").FindChild("fill");

        RectTransform fill = fill_trans.GetComponent<RectTransform>();
        Text field = fill_trans.FindChild("field").GetComponent<Text>();

        Vector2 sizeDelta = fill.sizeDelta;
        // A full bar is 280 units wide. For example, progress 0.5 gives a width of 140 and the
        // text '50%'.
        sizeDelta.x = (p_progress * 280);
        fill.sizeDelta = sizeDelta;

        field.text = Mathf.FloorToInt(p_progress * 100) + "%";
    }

    public void SetButtonColor(int p_id, Color p_color)
    {
        Transform btn_trans = 
            transform
                .FindChild("ui")
                .FindChild("bundles")
                    .GetChild(p_id)
                        .FindChild("button");

        Button btn = btn_trans.GetComponent<Button>();
        btn.image.color = p_color;
    }
}
