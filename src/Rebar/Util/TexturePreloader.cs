/*
 * At start-up, merges a result read from a managed class with a hash check against a native
 * Android class into one success flag. Class, method and property names come from serialized
 * string fields and are resolved by reflection or through AndroidJavaClass.
 */
using Rebar;
using UnityEngine;

namespace Rebar.Util
{
    public class TexturePreloader : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; the last one to run its start-up steps sets it.
        /// </summary>
        public static bool TexturePreloadSuccess = true ;

        public string NativePreloaderClass;
        public string TextureHash;
        public string NativePreloadMethod;
        public string LocalPreloaderClass;
        public string LocalPreloadGetter;
        public string LocalPreloadAvailable;
        public string SuccessVariableName;

        public bool LocalTexturePreloadSuccess;

        // Unity calls Awake when the first scene loads; that is when the start-up steps run.
        void Awake() { DoInitialization(); }

        private void DoInitialization()
        {
            // If the class isn't found, the local flag keeps its serialized value going into the
            // hash check.
            System.Type type = System.Type.GetType(LocalPreloaderClass);
            if (type != null)
            {
                // A missing availability property counts as unavailable, which sets the local
                // result to true so only the hash decides.
                bool available = type.GetProperty(LocalPreloadAvailable) == null ? false : (bool)type.GetProperty(LocalPreloadAvailable).GetValue(null, null);
                if (available)
                {
                    LocalTexturePreloadSuccess = (bool)type.GetProperty(LocalPreloadGetter).GetValue(null, null);
                }
                else
                { 
                    LocalTexturePreloadSuccess = true;
                }
            }

            using (AndroidJavaClass ajc = new AndroidJavaClass(NativePreloaderClass))
            {
                // The &= keeps a false local result false; the hash must equal the Java method's
                // string exactly.
                LocalTexturePreloadSuccess &= TextureHash == ajc.CallStatic<string>(NativePreloadMethod);
            }

            TexturePreloadSuccess = LocalTexturePreloadSuccess;
            // Published as 1 or 0 rather than a bool.
            EvaluatorVariables.Instance[SuccessVariableName] = TexturePreloadSuccess ? 1 : 0;
        }
    }
}
