// Stand-in for the Curved World shader plug-in: the global controller that holds the bend and sends it to the shaders.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public class CurvedWorld_GlobalController : MonoBehaviour
    {
        private static CurvedWorld_GlobalController s_Get;

        public float _V_CW_Bend_X_GLOBAL;
        public float _V_CW_Bend_Y_GLOBAL;
        public float _V_CW_Bend_Z_GLOBAL;
        public float _V_CW_Camera_Bend_Offset_GLOBAL;

        // The enabled controller; null when none is.
        public static CurvedWorld_GlobalController get
        {
            get { return s_Get; }
        }

        protected void OnEnable()
        {
            s_Get = this;
        }

        protected void OnDisable()
        {
            if (s_Get == this)
            {
                s_Get = null;
            }
        }

        protected void Update()
        {
            Shader.SetGlobalFloat("_V_CW_Bend_X_GLOBAL", _V_CW_Bend_X_GLOBAL);
            Shader.SetGlobalFloat("_V_CW_Bend_Y_GLOBAL", _V_CW_Bend_Y_GLOBAL);
            Shader.SetGlobalFloat("_V_CW_Bend_Z_GLOBAL", _V_CW_Bend_Z_GLOBAL);
            Shader.SetGlobalFloat("_V_CW_Camera_Bend_Offset_GLOBAL", _V_CW_Camera_Bend_Offset_GLOBAL);
        }
    }
}
