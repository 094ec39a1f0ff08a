/*
 * Switches the decorations of rendered level chunks on only near the camera view and near the
 * sled. Chunk render and destroy notifications from Level add or remove DeactivatableDecoration
 * components in a list kept sorted by x. Two ActiveRange trackers share that list, one setting
 * OnScreen and one setting NearSled. Each LateUpdate gives each tracker an x interval, and the
 * tracker toggles only the decorations that enter or leave its run. Any list change invalidates
 * both trackers, so their next update rebuilds from the previous interval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class DecorationActivator : MonoBehaviour
{
    /// <summary>
    /// Margin in world units added on both sides of the sled's swept interval.
    /// </summary>
    private const float SledExtent = 5;

    public ObleViaLevel Level;

    private List<DeactivatableDecoration> decorations = new List<DeactivatableDecoration>();

    private Camera Camera = null;

    private ActiveRange OnScreen;
    private ActiveRange NearSled;
    
    private void Awake()
    {
        // Both observers filter on this.Level as sender, so Level must be set before Awake.
        NotificationCenter.DefaultCenter.AddObserver(ChunksCreated, "ObleViaLevelChunksRendered", this.Level);
        NotificationCenter.DefaultCenter.AddObserver(ChunksDestroyed, "ObleViaLevelChunksDestroyed", this.Level);

        // The two trackers share one sorted list but keep separate runs; the lambda decides which
        // flag each one sets.
        OnScreen = new ActiveRange(decorations, (d, a) => d.OnScreen = a);
        NearSled = new ActiveRange(decorations, (d, a) => d.NearSled = a);
    }

    private void Start()
    {
        // Camera.main is looked up once; LateUpdate reads it as an orthographic camera.
        Camera = Camera.main;
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void ChunksCreated(Notification note)
    {
        var chunks = (List<ChunkGameObject>)note.UserInfo["chunks"];

        bool foundDecoration = false;

        foreach (var chunk in chunks)
        {
            foreach (var go in chunk.InstantiatedDecorations)
            {
                var decoScript = go.GetComponent<DeactivatableDecoration>();
                if (decoScript != null)
                {
                    foundDecoration = true;
                    decorations.Add(decoScript);
                }
            }
        }

        if (foundDecoration)
        {
            // The trackers binary-search and grow runs by index, so the list must stay sorted by
            // x; List.Sort is not stable, so decorations with equal x may swap places.
            decorations.Sort((d1, d2) =>
                {
                    float x1 = d1.transform.position.x;
                    float x2 = d2.transform.position.x;

                    if (x1 < x2)
                    {
                        return -1;
                    }
                    if (x1 > x2)
                    {
                        return 1;
                    }
                    return 0;
                });

            // Indices have shifted, so both runs are rebuilt on their next update.
            OnScreen.Invalidate();
            NearSled.Invalidate();
        }
    }
    private void ChunksDestroyed(Notification note)
    {
        var chunks = (List<ChunkGameObject>)note.UserInfo["chunks"];

        bool foundDecoration = false;

        foreach (var chunk in chunks)
        {
            foreach (var go in chunk.InstantiatedDecorations)
            {
                // Unity's bool test skips objects that were already destroyed.
                if (go)
                {
                    var decoScript = go.GetComponent<DeactivatableDecoration>();
                    if (decoScript != null)
                    {
                        decorations.Remove(decoScript);
                        foundDecoration = true;
                    }
                }
            }
        }

        if (foundDecoration)
        {
            OnScreen.Invalidate();
            NearSled.Invalidate();
        }
    }

    private void LateUpdate()
    {

        var tr = Level.GameController.SnowmobileController.CurrentData.Chasis.transform;
        var ph = tr.GetComponent<Rigidbody2D>();
        float x = tr.position.x;
        // Predicts the chassis position after the longest frame step; e.g. x = 100, velocity 30
        // and maximumDeltaTime 0.1 give 103, and with the extent added the interval is 95 to 108.
        float currentX = x + ph.velocity.x * Time.maximumDeltaTime;

        if (x < currentX)
        {
            // The branches only order the two ends, so moving left gives an interval of the same
            // shape.
            NearSled.SetActiveRange(x - SledExtent, currentX + SledExtent);
        }
        else
        {
            NearSled.SetActiveRange(currentX - SledExtent, x + SledExtent);
        }

        float cameraX = Camera.transform.position.x;
        float cameraY = Camera.orthographicSize;
        float cameraAspect = Camera.aspect;
        // Half the visible width; e.g. size 10 and aspect 1.6 give 16, so decorations within 16
        // units of the camera's x count as on screen.
        float xw = cameraY * cameraAspect;

        OnScreen.SetActiveRange(cameraX - xw, cameraX + xw);

    }

    /// <summary>
    /// Tracks a contiguous run of list indices, firstActive to lastActive, whose decorations are
    /// switched on. Because the list is sorted by x, the decorations inside any interval form such
    /// a run, so only those at its ends need toggling.
    /// </summary>
    private class ActiveRange
    {
        private List<DeactivatableDecoration> decorations;
        private Action<DeactivatableDecoration, bool> SetActive;

        public ActiveRange(List<DeactivatableDecoration> decorations, Action<DeactivatableDecoration, bool> setActive)
        {
            this.decorations = decorations;
            SetActive = setActive;
        }
            

        /// <summary>
        /// -1 means the run is unknown or empty; Invalidate sets it so SetActiveRange recovers the
        /// run first.
        /// </summary>
        private int firstActive = -1;
        private int lastActive;
        private float oldStart;
        private float oldEnd;
        

        /// <summary>
        /// The order of steps matters: recover the run if it was invalidated, trim ends now
        /// outside, seed from any index inside if the run emptied (as after a large jump), then
        /// extend outward. The interval is saved for the next recovery.
        /// </summary>
        public void SetActiveRange(float start, float end)
        {
            if (firstActive == -1)
            {
                FindOldActiveRange();
            }

            ShrinkActiveRange(start, end);

            if (firstActive < 0 || firstActive > lastActive)
            {
                int firstIndex = FindAnyIndex(start, end);
                if (firstIndex >= 0)
                {
                    firstActive = lastActive = firstIndex;

                    SetActive(decorations[firstActive], true);
                }
                else
                {
                    firstActive = lastActive = -1;
                }
            }

            GrowActiveRange(start, end);

            oldStart = start;
            oldEnd = end;
        }

        /// <summary>
        /// Recomputes the run for the last interval after the list changed and turns every member
        /// on, which also enables newly added decorations inside it.
        /// </summary>
        private void FindOldActiveRange()
        {
            int firstIndex = FindAnyIndex(oldStart, oldEnd);
            if (firstIndex != -1)
            {
                firstActive = firstIndex;
                lastActive = firstIndex;

                while (firstActive > 0 && decorations[firstActive - 1].transform.position.x >= oldStart)
                {
                    firstActive--;
                }
                while (lastActive + 1 < decorations.Count && decorations[lastActive + 1].transform.position.x <= oldEnd)
                {
                    lastActive++;
                }
                for (int i = firstActive; i <= lastActive; i++)
                {
                    SetActive(decorations[i], true);
                }
            }
            else
            {
                firstActive = lastActive = -1;
            }
        }

        private void ShrinkActiveRange(float start, float end)
        {
            // Front and back are trimmed separately; once they cross, the run is empty and
            // firstActive > lastActive.
            while (firstActive != -1 && firstActive < decorations.Count && firstActive <= lastActive && decorations[firstActive].transform.position.x < start)
            {
                SetActive(decorations[firstActive], false);
                firstActive++;
            }
            while (decorations.Count > 0 && lastActive >= 0 && lastActive >= firstActive && decorations[lastActive].transform.position.x > end)
            {
                SetActive(decorations[lastActive], false);
                lastActive--;
            }
        }

        /// <summary>
        /// Only extends a run that exists; SetActiveRange seeds it first.
        /// </summary>
        private void GrowActiveRange(float start, float end)
        {
            if (firstActive != -1)
            {
                while (firstActive > 0 && decorations[firstActive - 1].transform.position.x >= start)
                {
                    firstActive--;
                    SetActive(decorations[firstActive], true);
                }
                while (lastActive + 1 < decorations.Count && decorations[lastActive + 1].transform.position.x <= end)
                {
                    lastActive++;
                    SetActive(decorations[lastActive], true);
                }
            }
        }

        //performs binary search to find any deco within this range
        private int FindAnyIndex(float start, float end)
        {
            // E.g. with x values 2, 5, 9, 14 and the interval 6 to 10, index 1 (x 5) lies below,
            // so the search moves right and returns index 2 (x 9); an empty list returns -1.
            int min = 0;
            int max = decorations.Count - 1;

            while (min <= max)
            {
                int imid = (min + max) / 2;
                float mid = decorations[imid].transform.position.x;

                if (mid >= start && mid <= end)
                {
                    return imid;
                }

                if (mid >= end)
                {
                    max = imid - 1;
                }
                else
                {
                    min = imid + 1;
                }
            }

            return -1;
        }

        public void Invalidate()
        {
            firstActive = -1;
        }
    }
}
