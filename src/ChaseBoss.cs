/*
 * Moves this object along the terrain toward the player's sled with its own simple physics, and
 * counts how long the sled stays ahead of it. Each frame Update samples the ground with downward
 * raycasts at whole-number x positions around the object. It low-pass filters the highest hit into
 * a target height, integrates gravity, and on contact snaps to that height and turns velocity
 * along the local slope. Raycast hits sit in a five-slot ring buffer keyed by sample number and
 * shared by UpdateRaycastResults and GetNormal, so samples reused on later frames aren't cast
 * again. SetGameSceneController must run before Update, which reads the sled and game state
 * through Controller.
 */
using System;
using UnityEngine;


public class ChaseBoss : MonoBehaviour, IAcceptsGameSceneController
{
    public float MinSpeed = 1, MaxSpeed = 35;
    public float Acceleration = 28;
    /// <summary>
    /// Cutoff in hertz of the filter that smooths ground height into targetY; higher values follow
    /// the terrain more tightly.
    /// </summary>
    public float YPositionLowpassFilterCutoffFrequency = 3;
    /// <summary>
    /// World-x spacing between raycast samples: sample n is cast at x = n * this value, and a
    /// position maps to its nearest n by rounding.
    /// </summary>
    private const float RaycastSampleFrequency = 1;
    private const int NumberOfSamples = 5;

    protected GameSceneController Controller;

    private float targetY;
    private Vector2 velocity;
    private float currentRotation;

    public Transform rotateWithMotion;

    public virtual void SetGameSceneController(GameSceneController controller)
    {
        Controller = controller;
        Controller.SaveGame.Variables.LocalContext.Add("BossChaseTime", GetTime);
        Controller.SaveGame.Variables.GlobalContext.Add("BossChaseTime", GetTime);
    }

    protected virtual void OnDestroy()
    {
        Controller.SaveGame.Variables.LocalContext.RemoveVariable("BossChaseTime");
        Controller.SaveGame.Variables.GlobalContext.RemoveVariable("BossChaseTime");
    }
    private void Start()
    {
        targetY = transform.position.y;
    }

    /// <summary>
    /// Ring of cached raycasts: slot firstSampleIndex holds sample firstSampleNumber, and each
    /// following slot, wrapping around, holds the next sample number.
    /// </summary>
    private RaycastResult[] resultCache = new RaycastResult[NumberOfSamples];
    protected virtual void Update()
    {
        Vector2 sledPos = Controller.SnowmobileController.ChassisPhysics.position;
        float oldSledPosY = sledPos.y;
        Vector3 oldPos = transform.position;
        float oldX = oldPos.x;

        float dt = Time.deltaTime;
        // A paused frame would divide by zero in the contact acceleration below.
        if (dt == 0)
        {
            return;
        }

        // timeAhead grows only while the sled is to the right of this object and the game is in
        // neither Crash nor GameOver.
        if (sledPos.x > oldX && Controller.State != GameSceneController.GameState.Crash && Controller.State != GameSceneController.GameState.GameOver)
        {
            timeAhead += dt;
        }
        
        float hitY;
        // Rays start 300 units above the sled's height rather than this object's; a miss on any of
        // the five samples skips the ground step entirely.
        if (UpdateRaycastResults(oldX, oldSledPosY + 300, out hitY))
        {
            float curY = oldPos.y;

            // First-order low-pass: at 3 Hz, RC is about 0.053, so with dt = 1/60 alpha is about
            // 0.24 and targetY closes about a quarter of its gap to hitY per frame.
            float RC = 1.0f / (YPositionLowpassFilterCutoffFrequency * 2 * Mathf.PI);
            float alpha = dt / (RC + dt);
            float oldTargetY = targetY;
            targetY = hitY * alpha + (1 - alpha) * targetY;

            Vector2 Gdt = Physics2D.gravity * dt;

            var step = new Vector2(oldX, curY) + (velocity + .5f * Gdt) * dt;
            velocity += Gdt;
            if (step.y < targetY)
            {
                //resolve collision
                //assume that the snowmobile will sink a little bit in the ground
                //take the sampled position as the surface position
                //determine the slope at this position
                //resolve the velocity vector according to that slope

                //determine the amount of energy lost via the fast descent
                float deltaY = targetY - oldTargetY;

                // Surface normal from the samples one step left and one step right of the object's
                // nearest sample.
                var normal = GetNormal(oldX, oldSledPosY + 300);

                // A near-vertical surface has no usable slope, so only vertical speed is
                // cancelled.
                if (!Mathf.Approximately(normal.y, 0))
                {
                    //compute the required acceleration to sink to the surface in one epsilon deltaT :
                    //S = V0*t + a * t^2 * .5
                    float a = 2 * (targetY - step.y) / dt / dt;
                    //approximate the normal orthogonal complement, compute the acceleration in that direction
                    float accelerationDirection = normal.x / normal.y;
                    // normal.x / normal.y is the negated surface slope, so the push needed to
                    // reach the ground speeds x up downhill and slows it uphill; e.g. normal (0.6,
                    // 0.8) gives 0.75 of a.
                    float affectedAcceleration = accelerationDirection * a;

                    //accelerate the velocity vector
                    float oldSqrMagnitude = velocity.sqrMagnitude;

                    velocity.x += affectedAcceleration * dt;

                    if (velocity.x < MinSpeed)
                    {
                        velocity.x = MinSpeed;
                    }


                    // Points velocity along the slope, using -normal.x as the rise per unit of x.
                    velocity.y = -normal.x * velocity.x;
                    // Energy balance v² = v0² + 2 g Δh over the filtered height change, so rising
                    // ground costs speed; e.g. v0² = 100, g.y = -9.81 and deltaY = 0.5 give 90.19,
                    // about 9.5 units/s.
                    float velocitySqrMagnitude = Physics2D.gravity.y * 2 * deltaY + oldSqrMagnitude;
                    // A climb steeper than the speed allows would otherwise leave a negative
                    // square, and Sqrt would return NaN.
                    if (velocitySqrMagnitude < 0)
                    {
                        velocitySqrMagnitude = 0;
                    }

                    float newMagnitude = Mathf.Sqrt(velocitySqrMagnitude);
                    float oldMagnitude = velocity.magnitude;
                    // The slope step gives only the direction and the energy balance gives the
                    // size; a zero vector can't be rescaled.
                    if (!Mathf.Approximately(oldMagnitude, 0))
                    {
                        velocity *= newMagnitude / oldMagnitude;
                    }
                }
                else
                {
                    velocity.y = 0;
                }

                step.y = targetY;

                velocity.x += Acceleration * dt;
            }
                

            // Applies both on the ground and in the air, so a launch never exceeds MaxSpeed
            // horizontally.
            velocity.x = Mathf.Clamp(velocity.x, MinSpeed, MaxSpeed);

            oldPos = step;
        }
        else if (oldX < sledPos.x)
        {
            // With no ground under the samples, the object slides flat at MaxSpeed only while it
            // is behind the sled; velocity is left unchanged.
            oldX += MaxSpeed * dt;
            oldPos.x = oldX;
        }
        
        transform.position = oldPos;

        if (rotateWithMotion)
        {
            float targetWindmillRotation = Mathf.Rad2Deg * Mathf.Atan2(velocity.y, velocity.x);
            // Scales the heading by horizontal speed as a fraction of MaxSpeed, so slow motion
            // stays near level; e.g. a heading of -16 degrees at half MaxSpeed gives -8.
            float rotationBlend = Mathf.Lerp(0, targetWindmillRotation, Mathf.InverseLerp(0, MaxSpeed, Mathf.Abs(velocity.x)));
            // The step is the remaining gap times 10*dt, closing about a sixth of it per frame at
            // 60 fps.
            currentRotation = Mathf.MoveTowardsAngle(currentRotation, rotationBlend, Mathf.Abs(Mathf.DeltaAngle(currentRotation, rotationBlend)) * 10f * dt);
            rotateWithMotion.rotation = Quaternion.AngleAxis(currentRotation, Vector3.forward);
        }
    }

    /// <summary>
    /// Reads the five samples centred on x's nearest sample and returns the highest hit in hitY;
    /// e.g. x = 10.4 reads samples 8 to 12. Returns false at the first sample whose ray hit
    /// nothing.
    /// </summary>
    private bool UpdateRaycastResults(float x, float y, out float hitY)
    {
        var i = Mathf.RoundToInt(x / RaycastSampleFrequency) - 2;

        hitY = Single.NegativeInfinity;
        for (int j = i; j < i + NumberOfSamples; j++)
        {
            int cachedIndex = GetIndexOfCachedRaycastResultOrPerformAndCacheNewRaycast(j, y);
            if (!resultCache[cachedIndex].Valid)
            {
                return false;
            }
            hitY = Mathf.Max(hitY, resultCache[cachedIndex].Point.y);
        }
        return true;
    }

    private Vector2 GetNormal(float x, float y)
    {
        int i = Mathf.RoundToInt(x / RaycastSampleFrequency);
        int leftCacheIndex = GetIndexOfCachedRaycastResultOrPerformAndCacheNewRaycast(i - 1, y);
        int rightCacheIndex = GetIndexOfCachedRaycastResultOrPerformAndCacheNewRaycast(i + 1, y);

        Vector2 left = resultCache[leftCacheIndex].Point;
        Vector2 right = resultCache[rightCacheIndex].Point;

        // Rotates the left-to-right chord by +90 degrees, so the normal points up; e.g. left (9,
        // 0) and right (11, 2) give (-2, 2), about (-0.71, 0.71) once normalized.
        Vector2 result = new Vector2(left.y - right.y, right.x - left.x);

        return result.normalized;
    }

    /// <summary>
    /// Maps a sample number to its slot, sliding the window when the sample lies outside the five
    /// cached numbers and clearing slots whose samples left it; it raycasts unless the slot is
    /// already valid. E.g. with firstSampleNumber 0 and firstSampleIndex 0, sample 7 gives offset
    /// 3: the window becomes 3 to 7, slots 0 to 2 are cleared, and sample 7 lands in slot 2.
    /// </summary>
    private int GetIndexOfCachedRaycastResultOrPerformAndCacheNewRaycast(int sample, float y)
    {
        int index = 0;
        if (sample < firstSampleNumber)
        {
            var offset = firstSampleNumber - sample;
            firstSampleNumber -= offset;
            // C# % keeps the sign of the left operand, so a negative result is wrapped back into
            // range below.
            firstSampleIndex = (firstSampleIndex - offset) % resultCache.Length;
            if (firstSampleIndex < 0)
            {
                firstSampleIndex += resultCache.Length;
            }
            index = firstSampleIndex;

            // The slots now at the window's start held the samples that left its far end. At most
            // the whole ring is cleared, however far the window jumps.
            var count = Mathf.Min(offset, resultCache.Length);
            for (int i = 0; i < count; i++)
            {
                int j = (firstSampleIndex + i) % resultCache.Length;
                resultCache[j].Valid = false;
            }

        }
        else if (sample >= firstSampleNumber + resultCache.Length)
        {
            // The window moves so that sample is its last slot, the one before the new first.
            int offset = sample - firstSampleNumber - resultCache.Length + 1;
            firstSampleNumber += offset;
            int oldFirstIndex = firstSampleIndex;
            firstSampleIndex = (firstSampleIndex + offset) % resultCache.Length;
            index = (firstSampleIndex + resultCache.Length - 1) % resultCache.Length;
            var count = Mathf.Min(offset, resultCache.Length);
            for (int i = 0; i < count; i++)
            {
                int j = (oldFirstIndex + i) % resultCache.Length;
                resultCache[j].Valid = false;
            }
        }
        else
        {
            index = (firstSampleIndex + (sample - firstSampleNumber)) % resultCache.Length;
            if (resultCache[index].Valid)
            {
                return index;
            }
        }

        var pos = new Vector2(sample * RaycastSampleFrequency, y);
        // Casts straight down with no distance limit against layer mask 1536.
        var hit = Physics2D.Raycast(pos, Vector2.down, Single.PositiveInfinity, 1536);

        // A miss is cached too, so that sample is not cast again until its slot is cleared.
        resultCache[index].Valid = hit.collider != null;
        resultCache[index].Point = hit.point;

        return index;
    }

    float timeAhead;
    int firstSampleIndex;
    int firstSampleNumber;

    private struct RaycastResult
    {
        public bool Valid;
        public Vector2 Point;
    }

    double GetTime()
    {
        return timeAhead;
    }
}
