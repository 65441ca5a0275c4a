/*
 * Keeps a focus object near the origin by shifting a scene root's contents. Each frame, once the
 * focus object's local position is at least relocationDistance from its parent's origin, every
 * direct child of gameSceneRoot is moved by the negated offset. Rigidbodies and world-space
 * particles are shifted by the same delta, since world-space particles do not follow their
 * transform.
 */
using UnityEngine;

public class SceneTransposer : MonoBehaviour 
{
    //--------------------------------------------------------------
    #region Member Variables

    public Transform focusObject;
    public Transform gameSceneRoot;

    [Range(50, 10000)]
    public float relocationDistance = 50f;

    private ParticleSystem.Particle[] worldSpaceParticles;

    #endregion

    //--------------------------------------------------------------
    #region UNITY MESSAGES


    void Start() 
    {
        worldSpaceParticles = new ParticleSystem.Particle[ 16 * 1024 ];
    }
    
    // Update is called once per frame
    void Update() 
    {
        if( focusObject != null && gameSceneRoot != null )
        {
            if( focusObject.localPosition.magnitude >= relocationDistance )
            {
                // Example: a focus at local (0, 0, 60) with a distance of 50 has magnitude 60 ≥
                // 50, which gives a delta of (0, 0, -60).
                ExecuteMove( -focusObject.localPosition ); 
            }                
        }
    }

    #endregion

    //--------------------------------------------------------------
    #region Functions

    void ExecuteMove( Vector3 delta )
    {
        // Only direct children are moved; deeper nodes follow their parents' transforms.
        for( int i =0; i < gameSceneRoot.childCount; i++ )
        {
            Transform node = gameSceneRoot.GetChild(i);
            if (node.GetComponent<Rigidbody>() != null)
            {
                node.GetComponent<Rigidbody>().MovePosition(node.GetComponent<Rigidbody>().position + delta);
            }

            node.localPosition += delta;
            MoveWorldSpaceParticles( node, delta );
        }
    }


    void MoveWorldSpaceParticles( Transform node, Vector3 delta )
    {
        ParticleSystem ps = node.GetComponent<ParticleSystem>();
        if( ps != null && ps.simulationSpace == ParticleSystemSimulationSpace.World )
        {
            // GetParticles copies at most the buffer length, 16 * 1024 = 16384, into the shared
            // buffer, and the returned count bounds both the loop and SetParticles.
            int count = ps.GetParticles( worldSpaceParticles );
            Debug.Log( "Particle relocation count: " + count );
            for( int j =0; j< count; j++)
            {
                worldSpaceParticles[j].position += delta;
            }
            ps.SetParticles( worldSpaceParticles, count );
        }

        // Travese hierarchy
        for( int i = 0; i < node.childCount; i++ )
        {
            // Recursion visits every descendant, because a world-space system anywhere below the
            // child does not move with it.
            MoveWorldSpaceParticles( node.GetChild( i ), delta );
        }
    }


    #endregion


}
