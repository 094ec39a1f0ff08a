/*
 * Takes a snapshot of an Animator's int, float and bool parameters and of each layer's current
 * state and normalized time when OnAnimDisable is called. The next OnEnable restores that snapshot
 * and empties both lists. Unity does not call OnAnimDisable itself, so the snapshot exists only
 * when something calls it before disabling.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PreserveAnimatorOnDisable : MonoBehaviour
{
    private class AnimParam
    {
        public AnimatorControllerParameterType type;
        public string paramName;

        /// <summary>
        /// The value is boxed and stays null for parameter types other than int, float and bool.
        /// </summary>
        object data;

        public AnimParam(Animator anim, string paramName, AnimatorControllerParameterType type)
        {
            this.type = type;
            this.paramName = paramName;

            switch (type)
            {
                case AnimatorControllerParameterType.Int:
                    data = anim.GetInteger(paramName);
                    break;

                case AnimatorControllerParameterType.Float:
                    data = anim.GetFloat(paramName);
                    break;

                case AnimatorControllerParameterType.Bool:
                    data = anim.GetBool(paramName);
                    break;
            }
        }

        public object getData()
        {
            return data;
        }
    }

    private class AnimState
    {
        public int NameHash;
        public float Time;

        public AnimState(AnimatorStateInfo info)
        {
            NameHash = info.shortNameHash;
            Time = info.normalizedTime;
        }
    }

    Animator anim;
    List<AnimParam> parms = new List<AnimParam>();
    List<AnimState> state = new List<AnimState>();

    void Start()
    {
        // Start runs after the first OnEnable. That pass still works because both lists are empty
        // and anim is never used.
        anim = GetComponent<Animator>();
    }

    public void OnAnimDisable()
    {
        // Each call appends to the lists, and only OnEnable clears them.
        for (int i = 0; i < anim.parameters.Length; i++)
        {
            AnimatorControllerParameter param = anim.parameters[i];
            AnimParam animParam = new AnimParam(anim, param.name, param.type);
            parms.Add(animParam);
        }

        for (int i = 0; i < anim.layerCount; i++)
        {
            AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(i);
            state.Add(new AnimState(stateInfo));
        }
    }

    void OnEnable()
    {
        foreach (AnimParam param in parms)
        {
            // Parameters of other types, such as triggers, are skipped here and are not restored.
            switch (param.type)
            {
                case AnimatorControllerParameterType.Int:
                    anim.SetInteger(param.paramName, (int)param.getData());
                    break;

                case AnimatorControllerParameterType.Float:
                    anim.SetFloat(param.paramName, (float)param.getData());
                    break;

                case AnimatorControllerParameterType.Bool:
                    anim.SetBool(param.paramName, (bool)param.getData());
                    break;
            }
        }

        parms.Clear();

        int index = 0;
        foreach (AnimState animState in state)
        {
            // The list position is the layer index, because the snapshot loop added one entry per
            // layer in order.
            anim.Play(animState.NameHash, index, animState.Time);
            index++;
        }

        state.Clear();
    }
}
