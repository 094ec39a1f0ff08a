using System;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// A memory and CPU-efficient list for containing elements and associated timestamps.
    /// 
    /// This TimedList leverages a CIRCULAR array, where elements are kept in ascending
    /// order of insertion time along the array's index range.  Elements are only ever
    /// added on the "end", and the list tracks the next insertion index, which is also
    /// the index of the earliest element once the array has wrapped around.
    ///  
    /// Iteration starts with the most recent element and goes back in time until it
    /// reaches an element outside of the allotted time window.
    /// </summary>
    public class TimedList<T>
    {
        // Cache coherency will be much better if the order is ascending iteration
        // only ends up wrapping around at the end of the array rather than the
        // cache incoherency that a descending iteration order would cause
        private float[] Times;
        private T[] Objects;

        /// NextIndex is the index into which any new elements will be inserted.
        /// Index has the convenient property of being the oldest element, because
        /// all operations are structured in order to ensure that the following
        /// invariant is maintained:
        /// times[nextIndex] is the earliest known value, or if otherwise 0.
        /// This means that operations that otherwise need to search the whole
        /// array to find the minimum key can instead just quickly access the
        /// nextIndex value directly
        private int NextIndex;

        /// <summary>
        /// If this collection is capable of containing more objects than the current capacity,
        /// this integer will be greater than the length of times and objects.  This is the maximum
        /// number of elements the resizing algorithm is supposed to scale the collection up to.
        /// If the maxCapacity is the same length as the arrays, then this collection will
        /// *NOT* resize.  A maxCapacity of -1, if provided in the initializer, is replaced
        /// by the capacity
        /// </summary>
        private int MaxCapacity;

        /// <summary>
        /// The duration, if any, between the addition or latest-update of an element in the list and any previously existing elements for which that element may be said to occur
        /// </summary>
        private float MaxDuration;

        //////////////////////////////////////////////
        /// Public methods and properties
        //////////////////////////////////////////////

        /// <summary>
        /// Initializes the List with a given capacity, which is
        /// the number of elements the list will be able to contain
        /// without needing to resize.  If the max capacity is
        /// specified as -1, it is replaced by the capacity
        /// and so the internal arrays will never resize past
        /// their capacity.  Otherwise, if the max capacity is
        /// more than the capacity, the collection will resize
        /// as necessary up to some maximum of max capacity.
        /// </summary>
        /// <param name='capacity'>
        /// The initial capacity of the data structure.  This must
        /// be positive
        /// </param>
        /// <param name='maxCapacity'>
        /// The maximum number of elements ever to be put in this
        /// collection.  This must be either -1, or something
        /// greater than or equal to the specified capacity.
        /// If is -1, the max capacity will be taken as
        /// the specified capacity, and thus this collection
        /// will never resize during the course of its normal usage
        /// </param>
        /// <param name='maxDuration'>
        /// The maximum duration between the oldest element and a
        /// newly added one for which the collection still resizes
        /// instead of evicting the oldest element
        /// </param>
        public TimedList(int capacity, int maxCapacity = -1, float maxDuration = Single.PositiveInfinity)
        {
            if (capacity < 1)
            {
                throw new ArgumentException("Must have positive capacity", "capacity");
            }

            this.Times = new float[capacity];
            this.Objects = new T[capacity];
            // Any maxCapacity below capacity, including -1, becomes capacity, which turns resizing
            // off.
            this.MaxCapacity = Math.Max(capacity, maxCapacity);
            this.MaxDuration = maxDuration;
        }

        public int Count { get; private set; }
        
        int GetPreviousIndex(int index)
        {
            // Index 0 wraps to Count - 1, and on an empty list it yields 0. Example: Count 5,
            // index 0 gives 4. The wrap uses Count, not the array length.
            return ((index == 0 ? (Count == 0 ? 1 : Count) : index) - 1);
        }

        /// <summary>
        /// Add the specified object, if its time is late enough to maintain sorted
        /// order of all objects in the collection.  Time must be positive.
        /// </summary>
        /// <param name='obj'>
        /// The element to add.
        /// </param>
        /// <param name='time'>
        /// The timestamp of the element
        /// </param>
        public bool Add(T obj, float time)
        {
			// Zero marks an empty slot, so a non-positive time would break the NextIndex invariant
			// and end iteration early.
			if (time <= 0)
				return false;

            // If inserted out of order, return false
            float lastTime = Times[GetPreviousIndex(NextIndex)];
            // Equal times are accepted. On an empty list slot 0 holds 0, so any positive time
            // passes.
            if (time < lastTime)
            {
                return false;
            }

            bool resize = MaxCapacity > Times.Length;
            bool wrapAround = NextIndex == Times.Length;

            if (resize)
            {
                // A full array whose order still starts at index 0 can grow in place. NextIndex,
                // equal to the old length, becomes the first free slot. Growth is about 1.5x,
                // capped at MaxCapacity: 4 becomes 7, then 11. If the oldest element, at index 0,
                // is too old to keep, the write wraps to slot 0 and evicts it instead.
                if (wrapAround && time - Times[0] >= MaxDuration)
                {
                    NextIndex = 0;
                }
                else if (wrapAround)
                {
                    // Try resizing
                    int newLength = Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
                    Array.Resize(ref Times, newLength);
                    Array.Resize(ref Objects, newLength);
                }
                else
                {
                    // At this point, if NextIndex != Times.Length, then NextIndex a valid index
                    // and Times[NextIndex] is the earliest known value, except some hasn't actually been set yet
                    // because we've already adjusted that pointer forward.
                    float evictionTime = Times[NextIndex != Times.Length ? NextIndex : 0];
                    
                    // If the difference between the evictionTime
                    // and the insertion time is too great, we don't want to 
                    // resize, and instead just allow the object to be evicted earlier
                    bool shouldResize = evictionTime > 0 && time - evictionTime < MaxDuration;
                    // An eviction time of 0 means the slot is still empty, so it is filled without
                    // growing.
                    if (shouldResize)
                    {
                        int newLength = Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
                        float[] newTimes = new float[newLength];
                        T[] newObjs = new T[newLength];

                        // Unrolls the ring so the oldest element lands at index 0. Example: length
                        // 4 and NextIndex 1 give the order t1, t2, t3, t0, and NextIndex 4 is the
                        // first free slot.
                        int copyLength = Times.Length - NextIndex;
                        Array.Copy(Times, NextIndex, newTimes, 0, copyLength);
                        Array.Copy(Times, 0, newTimes, copyLength, NextIndex);
                        Array.Copy(Objects, NextIndex, newObjs, 0, copyLength);
                        Array.Copy(Objects, 0, newObjs, copyLength, NextIndex);
                        NextIndex = Times.Length;
                        Times = newTimes;
                        Objects = newObjs;
                    }
                }
            }
            else
            {
                if (wrapAround)
                {
                    // Without resizing, the write goes to slot 0 and overwrites the oldest
                    // element.
                    NextIndex = 0;
                }
            }

            // Perform actual insertion.
            Times[NextIndex] = time;
            Objects[NextIndex] = obj;

            NextIndex++;

            // Update size
			if (Count < Times.Length) Count += 1;

			return true;
		}
		
		/// <summary>
		/// Tells this list to initialize itself, and call either the start closure,
		/// followed by an iterator method repeatedly until it is passed all elements
		/// up until an element that will cause the list to return false from the
		/// iterator.  The start closure is passed the index of the element at which
		/// iteration will begin
		/// </summary>
		void Iterate (float maximumAllowedTimePassedSinceReferenceTime, float referenceTime, 
                      Action<int> start, Func<int, bool> iterator)
		{
            // Things should be added in ascending time order
            // so the most recent element is the one before the NextIndex
			int currentIdx = GetPreviousIndex(NextIndex);
			
            // An empty list or an empty newest slot leaves nothing to visit.
            if (Count == 0 || Times[currentIdx] <= 0) { return; }
			
			int count = 0;
			
			// A non-positive reference time means the window is measured from the newest element.
			if (referenceTime <= 0)
			{
				referenceTime = Times[currentIdx];
			}
			
			// Example: newest 100 and window 30 give 70, so elements timed 70 or later are
			// visited. An infinite window yields 0, so all are visited.
			float allowedOldestTime = Math.Max(0, referenceTime - maximumAllowedTimePassedSinceReferenceTime);
			
			if (start != null) { start(currentIdx); }
			
			do
			{
				// Stops at the first element older than the window or at an empty slot. The loop
				// also stops after Count steps, so it never wraps past the newest element.
				if (Times[currentIdx] < allowedOldestTime || Times[currentIdx] <= 0) { break; }
				// An iterator returning false ends the walk at once.
				if (!iterator(currentIdx)) { return; }
				currentIdx = GetPreviousIndex(currentIdx);
			} while (++count < Count);
		}

        public T GetOldestElement(out float time, 
            float maximumAllowedTimePassedSinceReferenceTime = Single.PositiveInfinity,
            float referenceTime = -1)
        {
            time = 0;
            int oldestIndex = -1;
            Iterate(maximumAllowedTimePassedSinceReferenceTime,
                referenceTime,
                null,
                delegate(int index) { oldestIndex = index; return true; });
            // The walk goes from newest to oldest, so the last index visited is the oldest inside
            // the window. When nothing is visited, the result is default with time 0.
            if (oldestIndex == -1)
            {
                return default(T);
            }
            time = Times[oldestIndex];
            return Objects[oldestIndex];
        }

        public T GetOldestElement(float maximumAllowedTimePassedSinceMostRecentEntry = Single.PositiveInfinity,
            float referenceTime = -1)
        {
            float throwaway;
            return GetOldestElement(out throwaway, maximumAllowedTimePassedSinceMostRecentEntry, referenceTime);
        }
		
		public T GetMostRecentElement()
		{
			var idx = GetPreviousIndex(NextIndex);
			return Objects[idx];
		}
		
		/// <summary>
		/// This implementation is a bit better than just using the equals, because it has
		/// a time constraint on the list itself.  Even if you add it multiple times after
		/// its maximum time is up, it doesn't count as actually having been inserted, even
		/// if it wasn't ever evicted from the list.
		/// </summary>
		public bool Contains(T elem, 
                             float maximumAllowedTimePassedSinceReferenceTime = Single.PositiveInfinity, 
                             float referenceTime = -1)
		{
            bool found = false;
			Iterate(maximumAllowedTimePassedSinceReferenceTime,
                    referenceTime, null,
				delegate(int index)
				{
                    if (ObjectUtil.IsEqual(Objects[index], elem))
					{
						found = true;
						// Returning false stops at the newest match.
						return false;
					}
					return true;
				}
			);
            return found;
		}
        
        /// Moves the object to the end of the list with the new time if it is
        /// already in the list, or adds it otherwise.  Returns whether the object
        /// was contained within the allowed time.
	    public bool UpdateOrAdd(T obj, float time, 
                                float maximumAllowedTimePassedSinceReferenceTime = Single.PositiveInfinity)
	    {
			// Things should be added in ascending time order
	        // so the most recent element is the one before the NextIndex
			int max = GetPreviousIndex(NextIndex);
			
			if (time <= 0) { return false; }
			
			// If inserted out of order, ignore
			if (time < Times[max])
			{
				return false;
			}
			
			// Searches only the Count live slots, not the unused ones after them.
			int index = Array.IndexOf(Objects, obj, 0, Count);
			
			if (index < 0)
			{
				Add(obj, time);
				// A new element reports false, since it was not already contained.
				return false;
			}
			
			// The comparison is strict: old time 40, new time 100 and window 60 give 40 > 40,
			// which is false.
			bool wasContained = Times[index] > time - maximumAllowedTimePassedSinceReferenceTime;
			
			// Okay, so we need to (A) change the position for index, then optionally
			// resort, by (B), putting it at the end
			int srcIndex, dstIndex, amount;
			
			if (index < max)
			{
				// Example: index 1 with the newest at 4: slots 2 to 4 shift down to 1 to 3, and
				// the element moves to slot 4 with the new time.
				amount = max - index;
				srcIndex = index+1;
				dstIndex = index;
			}
			else if (index > max)
			{
				amount = index - max;
				srcIndex = max;
				dstIndex = max+1;
				max++;
				NextIndex++;
			}
			else
			{
				// The element is already the newest, so only its time changes.
				Times[max] = time;
				return wasContained; // This was the max element
			}
			
			Array.Copy(Objects, srcIndex, Objects, dstIndex, amount);
			Array.Copy(Times, srcIndex, Times, dstIndex, amount);
			Objects[max] = obj;
			Times[max] = time;
			
			return wasContained;
		}

        public bool Empty
        {
            get
            {
                return Count == 0;
            }
        }

        public void Clear()
        {
            Array.Clear(Times, 0, Times.Length);
            Array.Clear(Objects, 0, Objects.Length);
            NextIndex = 0;
            Count = 0;
        }
    }
}
