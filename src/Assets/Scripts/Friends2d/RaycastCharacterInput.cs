namespace Friends2d
{

using UnityEngine;

[RequireComponent(typeof(RaycastCharacterController))]
public class RaycastCharacterInput : MonoBehaviour
	{

	RaycastCharacterController cc;

	public KeyCode upButton = KeyCode.W;
	public KeyCode downButton = KeyCode.S;
	public KeyCode leftButton = KeyCode.A;
	public KeyCode rightButton = KeyCode.D;
		
	public KeyCode jumpButton = KeyCode.K;


    public bool isNoJUMP = false;

	[HideInInspector]
	public float x = 0f,y = 0f;
	[HideInInspector]
	public bool isUpInput = false,isDownInput = false,isLeftInput = false,isRightInput = false;
	[HideInInspector]
	public bool jumpButtonDown = false, jumpButtonHeld = false, isJumpUp = false;
		
	void Start()
	{
		cc = GetComponent<RaycastCharacterController>();
	}
		
	void Update()
	{
#if UNITY_ANDROID || UNITY_IOS || UNITY_WP8  || UNITY_EDITOR

            if (isRightInput == true)
            {
                x = 1f;
                isRightInput = false;
            }
            else if (isLeftInput == true)
            {
                x = -1f;
                isLeftInput = false;
            }
            else
                x = 0f;
 
                    
            if( (isUpInput == false && isDownInput == false) ) 
            {
                y = Input.GetAxis("Vertical");
            }
            else
            {
                if (isUpInput == true) 
                {
                    y = 1f;
                    isUpInput = false;
                }
                else if (isDownInput == true)
                {
                    y = -1f;
                    isDownInput = false;
                }
            }

        if (cc.State == CharacterState.HOLDING)
                jumpButtonHeld = true;
            else
                jumpButtonHeld = false;

#else
        x = Input.GetKey(leftButton) ? -1f : (Input.GetKey(rightButton) ? 1f : 0f);
		y = Input.GetKey(downButton) ? -1f : (Input.GetKey(upButton) ? 1f : 0f);

            if ( isNoJUMP == false &&  Input.GetKey(jumpButton))
                jumpButtonHeld = true;
            else
                jumpButtonHeld = false;
#endif

#if UNITY_ANDROID || UNITY_IOS || UNITY_WP8 
		jumpButtonDown = isJumpUp;
#else
            jumpButtonDown = Input.GetKeyDown(jumpButton);
#endif
        }
	}
}
