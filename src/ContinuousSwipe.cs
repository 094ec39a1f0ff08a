/*
 * Tracks swipes per pointer on top of a hold button. A pointer going down on this component
 * creates a SwipeData keyed by pointer id, and each frame while it is held the finger's screen
 * position is fed into that SwipeData. SwipeData keeps a rolling average of recent movement and
 * latches a direction once the movement is fast and far enough, and at that point a start
 * notification is posted. On release an end notification follows if a direction was latched, and
 * the entry is removed. Sibling components under one parent share a single Swipes dictionary, set
 * up in Start, while each instance only advances the pointers it received itself.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContinuousSwipe : HoldButton
{
    public const string SwipeStartNotification = "ContinuousSwipeNotificationSwipeStartNotification";
    public const string SwipeEndNotification = "ContinuousSwipeNotificationSwipeEndNotification";
    
    /// <summary>
    /// Shared by reference among sibling ContinuousSwipe components (see Start), so a pointer id is
    /// unique across all of them. It is null until Start has run.
    /// </summary>
    public Dictionary<int, SwipeData> Swipes { get; protected set; }

    /// <summary>
    /// Pointer ids that went down on this instance. Update only advances these, so siblings sharing
    /// the dictionary do not feed the same finger twice.
    /// </summary>
    private readonly HashSet<int> ownPointers = new HashSet<int>();
    
    
    /// <summary>
    /// Per-finger motion filter fed one position per frame through AddTouch. The first call only
    /// records the position. Later calls push each frame's movement into a 15-slot ring buffer, and
    /// the running average of that buffer decides the direction and state.
    /// </summary>
    public class SwipeData
    {
        private const int BUFFER_SIZE = 15;
        /// <summary>
        /// Besides being the minimum average speed, this value also scales pixel movement by dpi in
        /// SwipeBufferData.
        /// </summary>
        private const float SPEED_THRESHOLD = 100;
        private const float DISTANCE_THRESHOLD = 4;

        struct SwipeBufferData
        {
            public float speed;
            public Vector2 distance;

            public SwipeBufferData(Vector2 previousPosition, Vector2 position)
            {
                // Pixel movement scaled by 100 / dpi: on a 200 dpi screen a 10 px step becomes 5
                // units, which keeps the thresholds similar across resolutions.
                distance = (position - previousPosition) * SPEED_THRESHOLD / Screen.dpi;
                // Units per second for this frame: a 5 unit step at 1/60 s gives 300, above the
                // threshold of 100.
                speed = distance.magnitude / Time.deltaTime;
            }
        }

        public Swipe.SwipeDirection Direction;
        public SwipeState State;

        SwipeBufferData[] buffer;
        private int bufferIndex = -1;
        private bool bufferFull;

        private Vector2 previousPosition;
        /// <summary>
        /// Running mean of the buffer. Each slot contributes one fifteenth and empty slots count as
        /// zero, so the average ramps up over the first 15 samples.
        /// </summary>
        private SwipeBufferData average;

        public SwipeData()
        {
            buffer = new SwipeBufferData[BUFFER_SIZE];
            State = SwipeState.none;
        }

        private static int nextIndex(int index)
        {
            return (index + 1) % BUFFER_SIZE;
        }

        public void Cancel()
        {
            Direction = Swipe.SwipeDirection.none;
            State = SwipeState.none;
        }

        public void AddTouch(Vector2 position)
        {
            // A sample needs two positions, so the first call skips this block and only stores
            // previousPosition.
            if (bufferIndex >= 0)
            {
                //remove falling value
                SwipeBufferData falling = buffer[bufferIndex];
                // Subtracting the slot about to be overwritten before adding the new sample keeps
                // the mean current without summing the whole buffer again.
                average.speed -= falling.speed / BUFFER_SIZE;
                average.distance -= falling.distance / BUFFER_SIZE;

                //add new value
                SwipeBufferData current = new SwipeBufferData(previousPosition, position);
                average.speed += current.speed / BUFFER_SIZE;
                average.distance += current.distance / BUFFER_SIZE;
                buffer[bufferIndex] = current;

                // Angle of the averaged movement in degrees, from -180 to 180. An average of (0,
                // 5) gives 90, which lies in the up range of 45 to 135. Exactly 45 counts as right
                // and exactly 135 as up.
                float angle = Mathf.Atan2(average.distance.y, average.distance.x) * 180 / Mathf.PI;
                Swipe.SwipeDirection direction;
                if (angle > 135 || angle < -135)
                {
                    direction = Swipe.SwipeDirection.left;
                }
                else if (angle > 45)
                {
                    direction = Swipe.SwipeDirection.up;
                }
                else if (angle < -45)
                {
                    direction = Swipe.SwipeDirection.down;
                }
                else
                {
                    direction = Swipe.SwipeDirection.right;
                }

                // start lasts for one sample: the call after it was set moves it to hold, so
                // Update sees start in exactly one frame.
                if (State == SwipeState.start)
                {
                    State = SwipeState.hold;
                }

                // The direction latches once set and stays until Cancel resets it. Both a distance
                // over 4 units on either axis and a speed over 100 are needed, e.g. an average of
                // (5, 0) at speed 300 starts a right swipe.
                if (Direction == Swipe.SwipeDirection.none)
                {
                    if (Mathf.Abs(average.distance.x) > DISTANCE_THRESHOLD || Mathf.Abs(average.distance.y) > DISTANCE_THRESHOLD)
                    {
                        if (average.speed > SPEED_THRESHOLD)
                        {
                            Direction = direction;
                            State = SwipeState.start;
                        }
                    }
                }
            }
            // The index advances after the write, so on the next call it points at the oldest
            // slot, wrapping from 14 back to 0.
            bufferIndex = nextIndex(bufferIndex);
            if (!bufferFull && bufferIndex == 0)
            {
                bufferFull = true;
            }
            previousPosition = position;
        }

        public override string ToString()
        {
            return string.Format("[SwipeData: Direction={0}, State={1}, bufferIndex={2}, bufferFull={3}, average.speed={4}, average.distance={5}, previousPosition={6}]", Direction, State, bufferIndex, bufferFull, average.speed, average.distance, previousPosition);
        }
        
    }

    public enum SwipeState
    {
        none,
        start,
        hold,
        end,
    }

    protected virtual void SwipeStart()
    {
        Post(SwipeStartNotification);
    }

    protected virtual void SwipeEnd()
    {
        Post(SwipeEndNotification);
    }
    protected void Post(string notification)
    {
        NotificationCenter.DefaultCenter.PostNotification(notification, this);
    }

    /// <summary>
    /// Whichever component under this parent starts first creates the dictionary, and later ones
    /// reuse that reference. GetComponentsInChildren also returns this component and deeper
    /// descendants of the parent.
    /// </summary>
    void Start()
    {
        ContinuousSwipe[] siblings = transform.parent.GetComponentsInChildren<ContinuousSwipe>();
        foreach (ContinuousSwipe sibling in siblings)
        {
            if (sibling.Swipes != null)
            {
                Swipes = sibling.Swipes;
                return;
            }
        }
        Swipes = new Dictionary<int, SwipeData>();
    }
    
    void Update()
    {
        if (IsDown)
        {
            foreach (Touch touch in Input.touches)
            {
                SwipeData swipe = Swipes.Get(touch.fingerId);
                // Only fingers that have an entry and that this instance owns are advanced; a null
                // from Get is skipped.
                if (swipe != null && ownPointers.Contains(touch.fingerId))
                {
                    swipe.AddTouch(touch.position);

                    // Posted in the frame the swipe latches; from the next sample on, the state is
                    // hold.
                    if (swipe.State == SwipeState.start)
                    {
                        SwipeStart();
                    }
                }
            }
        }
    }

    protected override void TouchDown(PointerEventData eventData)
    {
        base.TouchDown(eventData);
        
        // Because the dictionary is shared, an id can already be present. The old entry is logged
        // together with a dump of all swipes and then replaced, so Add does not throw.
        if (Swipes.ContainsKey(eventData.pointerId))
        {
            string str = "pointerID to be added (" + eventData.pointerId + ") already exists. Swipes (" + Swipes.Count + " swipes): {";
            foreach(KeyValuePair<int, SwipeData> pair in Swipes)
            {
                str += pair.Key + ":" + pair.Value + ", ";
            }
            str += "}";
            Debug.LogException(new Exception(str));
            Swipes.Remove(eventData.pointerId);
        }
        
        Swipes.Add(eventData.pointerId, new SwipeData());
        ownPointers.Add(eventData.pointerId);
    }
    
    protected override void TouchUp(PointerEventData eventData)
    {
        base.TouchUp(eventData);

        // Relies on TouchDown having added this pointer; the indexer throws KeyNotFoundException
        // otherwise.
        SwipeData swipe = Swipes[eventData.pointerId];
        // Only swipes that latched a direction (start or hold) post an end. A cancelled swipe or
        // one that never started is removed silently.
        if (swipe.State != SwipeState.none)
        {
            swipe.State = SwipeState.end;
            SwipeEnd();
        }
        Swipes.Remove(eventData.pointerId);
        ownPointers.Remove(eventData.pointerId);
    }
}
