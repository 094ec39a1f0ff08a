using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Follows MovingReference scaled per axis by ParallaxAmount, plus a steady drift from MotorSpeed.
/// With ViewingReference set, it also parents a horizontal row of copies of itself.
/// </summary>
public class Parallax : MonoBehaviour{

    public Transform ViewingReference;
    public Transform MovingReference;

    public Vector3 InitialOffset;

    public Vector2 ParallaxAmount = Vector2.one * 0.5f;
    public Vector2 MotorSpeed;
    private Vector3 motorDistance;

    private Vector3 referencePosition{
        get{
            if (MovingReference) {
                return MovingReference.position;
            }
            return Vector3.zero;
        }
    }
    private Vector3 initialPosition;
    private Vector3 initialCameraPosition;
    public int PoolSize = 3;
    public float RepositionPoolInterval = 3f;

    [SerializeField,HideInInspector]
    private bool isClone;

    private RectTransform[] pool;
    private float width;
    private float worldDistance;
    
    void Start(){
        initialPosition = transform.position;
        // Falls back to the main camera; with neither, the reference is the origin.
        if (MovingReference == null && Camera.main) {
            MovingReference = Camera.main.transform;
        }
        // Chosen so the first frame's parallax term is InitialOffset scaled by ParallaxAmount.
        initialCameraPosition = referencePosition - InitialOffset;

        if (ViewingReference != null) {
            // isClone is serialized, so Instantiate copies it; setting it first makes each copy
            // remove its Parallax instead of cloning again.
            if (!isClone){
                isClone = true;
                // At least two, since worldDistance reads pool[1].
                PoolSize = Mathf.Max(2,PoolSize);
                pool = new RectTransform[PoolSize];
                RectTransform rectTransform = GetComponent<RectTransform>();
                width = rectTransform.rect.width;

                GameObject newInstance;
                for (int i = 0; i < PoolSize; i++) {
                    newInstance = Instantiate(gameObject) as GameObject;
                    pool[i] = newInstance.GetComponent<RectTransform>();
                }
                //Arrange clones:
                int index = 0;
                foreach (var rect in pool) {
                    //things could get really messed up if this script is put on a object not at (0,0,0) or with rotation != (0,0,0)
                    rect.SetParent(transform);
                    rect.localPosition = Vector3.right * (width * index++);
                    rect.localScale = Vector3.one;
                }
                //The pool is organized horizontally, so it's convenient to know the worldDistance between its first and second members.
                worldDistance = pool[1].position.x - pool[0].position.x;

                // Only the copies draw; this object stays as their moving parent.
                Destroy(GetComponent<Image>());
                Destroy(GetComponent<CanvasRenderer>());

                InvokeRepeating("MovePool", 0f, Mathf.Max(RepositionPoolInterval, 0.1f));
            }else{
                Destroy(this);
            }
        }

    }

    /// <summary>
    /// Moves the copy farthest from ViewingReference to the opposite end of the row, so the row
    /// keeps covering it.
    /// </summary>
    IEnumerator MovePool(){
        RectTransform left = null;
        RectTransform right = null;

        //Search for the outermost clones:
        foreach (RectTransform rect in pool) {
            if (left == null || left.position.x > rect.position.x) {
                left = rect;
            }
            if (right == null || right.position.x < rect.position.x) {
                right = rect;
            }
        }

        float nearestDistance = Mathf.Abs(left.position.x - ViewingReference.position.x);
        float furthestDistance = Mathf.Abs(right.position.x - ViewingReference.position.x);
        float distance = Mathf.Abs(nearestDistance - furthestDistance);
        //if the reference is off-centre between the outermost clones by more than the distance between neighbouring clones, move one of them:
        if (distance > worldDistance) {
            //if the reference is closer to the right element, place left at the right of right:
            if (nearestDistance > furthestDistance) {
                // Width 100, copies at 0, 100 and 200, reference at 190: the copy at 0 moves to
                // 300.
                left.localPosition = right.localPosition + Vector3.right * width;
            } else {//if the reference is closer to the left element, place right relative to left:
                right.localPosition = left.localPosition + Vector3.left * width;
            }
        }
        return null;
    }

    void LateUpdate () {
        motorDistance += (Vector3)MotorSpeed * Time.deltaTime;
        // With ParallaxAmount 0.5, a 10-unit reference move shifts this 5; the drift is added
        // unscaled.
        Vector3 newPosition = initialPosition + motorDistance + Vector3.Scale(referencePosition - initialCameraPosition, ParallaxAmount);
        //The performance hit caused by the query 'referencePosition-initialCameraPosition' could be reduced by querying
        //the camera position only when it changes, or even better, by layering local parallax objects with the farthest with 
        //the lowest z coordinate.

        newPosition.z = transform.position.z;//Preserving final z offset for possible layering

        transform.position = newPosition;
    }
}
