using UnityEngine;


public class SpinScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        // This adds 1 degree per rendered frame, so the spin speed follows the frame rate.
        transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z + 1);
	}
}
