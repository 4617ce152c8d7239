using UnityEngine;

/// <summary>
/// Orbit camera: the parent transform is the pivot, and this object is offset from it along local
/// x.
/// </summary>
public class MovCamara : MonoBehaviour {
	// Private variables
	protected float cameraDistance = 1000;                   // Distance to keep camera from target

	// Smoothing and damping
	public float mouseSen = 4f;           
	public float scrollSen = 2f;          
						
	public float orbitDamp = 10f;         
	public float scrollDamp = 6f;         

	public bool cameraDisable = false;
	protected Transform cameraView;           // Store main camera for reference
	protected Transform reference;            // Gets A reference to the target camera transform (should be a legit transform)
	
	// Current rotation of camera
	protected Vector3 rotationReference;
	protected Vector3 moveReference;
	
		
	void Start()
	{
		// Setup references and set initial position and rotation
		cameraView = transform;                                // transform this script is on is the main camera
		// Needs a parent transform; without one, the first LateUpdate fails.
		reference = transform.parent;  			       // target 
	}
	
	void LateUpdate()
	{
	    // Left Shift toggles whether input is read; damping still runs while it is disabled.
	    if(Input.GetKeyDown(KeyCode.LeftShift)){
     		cameraDisable = !cameraDisable;
		}

		if(!cameraDisable){	
			moveReference = reference.position;

			// The target position if its being controlled
			if (Input.GetMouseButton(2))
			{
				moveReference.x += Input.GetAxis("Mouse X") * mouseSen * 100;
                moveReference.z += Input.GetAxis("Mouse Y") * mouseSen * 100;
                // Panning keeps the pivot on the ground plane.
                moveReference.y = 0;
				
				reference.position = moveReference;
			}
								
			// The target rotation if its being controlled
			if ((Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0) && Input.GetMouseButton(1))
			{              
				rotationReference.x += Input.GetAxis("Mouse X") * mouseSen;
				rotationReference.y -= Input.GetAxis("Mouse Y") * mouseSen;
                
	            // Clamping
				rotationReference.y = Mathf.Clamp(rotationReference.y, -90, 90);
			}
			
			// Zoom intensity
			if (Input.GetAxis("Mouse ScrollWheel") != 0)
			{
				// Zoom
				float distanceDif = Input.GetAxis("Mouse ScrollWheel") * scrollSen;
				
				// Relative speed              
				distanceDif *= cameraDistance * 0.3f;
				// The zoom step scales with the current distance: at 1000, one scroll unit at
				// sensitivity 2 changes it by 600.
				cameraDistance += distanceDif;
				
				// Clamping            
				cameraDistance = Mathf.Clamp(cameraDistance, 1.5f, 100000);
			}
		}
        

		// Damping
		Quaternion xRot = Quaternion.Euler(0, rotationReference.x, rotationReference.y);
		reference.rotation = Quaternion.Lerp(reference.rotation, xRot, Time.deltaTime * orbitDamp);
        // Compares against +distance but lerps toward -distance, so the lerp runs on every frame;
        // height is fixed at 500.
        if (cameraView.localPosition.x != cameraDistance)
        {
            cameraView.localPosition = new Vector3(Mathf.Lerp(cameraView.localPosition.x, cameraDistance * -1, Time.deltaTime * scrollDamp), 500, 0);

        }
		
	}

}
