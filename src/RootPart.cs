/*
 * Collects a connected structure of breakable parts by walking PartsAbove and PartsBelow
 * depth-first from the part on this object. Each part found is pointed back here through Root. The
 * first report of any part exploding or detaching sets the matching flag and, if a subclass names
 * a notification, posts it; later reports change nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class RootPart : MonoBehaviour {

    

    protected BreakablePart root;
    public bool Exploded {get;private set;}

    public bool Dismantled {get;private set;}

    protected List<BreakablePart> parts = new List<BreakablePart>();


	// Use this for initialization
	void Start () {
        root = GetComponent<BreakablePart>();
        parts.Add(root);
        // The root is added before recursing, so the walk never returns to it.
        AddConnectedParts(root);
	}

    private void AddConnectedParts(BreakablePart root){
        
        // The parameter shadows the root field; every part visited is pointed back at this object.
        root.Root = this;

        List<BreakablePart> possibleParts = new List<BreakablePart>();
        possibleParts.AddRange(root.PartsAbove);

        possibleParts.AddRange(root.PartsBelow);

        foreach (var p in possibleParts) {
            // The Contains check stops cycles between linked parts, at linear cost per check.
            if(! parts.Contains(p)){
                parts.Add(p);
                AddConnectedParts(p);
            }
        }

    }

    /// <summary>
    /// Null by default, so the base class posts nothing.
    /// </summary>
    protected virtual string ExplodedNotification { get {return null;} }

    protected virtual string DismantledNotification { get {return null;} }

    public virtual void PartExploded(BreakablePart part){
        if(!Exploded){
            Exploded = true;
            if(ExplodedNotification != null){
                NotificationCenter.DefaultCenter.PostNotification(ExplodedNotification, this);
            }
        }
    }

    public virtual void PartDetached(BreakablePart part){
        if(!Dismantled){
            Dismantled = true;
            if(DismantledNotification != null){
                NotificationCenter.DefaultCenter.PostNotification(DismantledNotification, this);
            }
        }
    }
}
