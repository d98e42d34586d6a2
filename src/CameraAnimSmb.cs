using UnityEngine;

/// <summary>
/// State machine behaviour that drives the fight camera, environment animator and layer lock from
/// flags set on each cutscene state.
/// </summary>
public class CameraAnimSmb : StateMachineBehaviour
{
	public cam_idle_state_position idle_position_on_exit;
	public bool UseP2Cam;
	public bool UseWideClipPlane;
	public bool DisableFade;
	public bool Submission_In_State;	//To change this check the below logic.
	public bool ForceLayerChangeForNextState;
	public bool Use_Size_Scale;
	public bool LockLayerAtStart;
	public bool UnlockLayerAtEnd;

	Animator mEnvironmentAnim;


	public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
        //Check what's on for layer 0, that the state is the submission Opponent
        if (Submission_In_State && animator.GetInteger("Player_Turn_ID") == 0)		//We are in the opponent's turn
        {
            animator.SetBool("P2_Cam", true);
        }
        else
        {
            animator.SetBool("P2_Cam", false);
        }

        // Only execute if the respective layer is used.
        if (animator.GetLayerWeight(layerIndex) == 0 && layerIndex != 0)
        {
            return;
        }

        // Lock the layer if on.
        if (LockLayerAtStart)
        {
            animator.SetBool("Lock_Layer", true);
        }

        // Adjust the fade.
        if (DisableFade)
        {
            Singleton<WrestlerFightCamera>.Instance.EnableFade(false);
        }

		// change the idle type on exit.
		if( idle_position_on_exit != cam_idle_state_position.none )
		{
			animator.SetFloat( "Idle_Type_Cam", (float)idle_position_on_exit );
			animator.SetInteger( "Idle_Type_Cam_Position", (int)idle_position_on_exit );

			// Set the idle position for the background animator.
			if(Singleton<WrestlerFightController>.HasInstance) {
				mEnvironmentAnim = Singleton<WrestlerFightController>.Instance.GetEnvironmentAnim();
			} else if(Singleton<WrestlerFightPreview>.HasInstance) {
				mEnvironmentAnim = Singleton<WrestlerFightPreview>.Instance.GetEnvironmentAnim();
			}

			if(mEnvironmentAnim != null) {
				mEnvironmentAnim.SetFloat( "Idle_Type", (float)idle_position_on_exit );
				mEnvironmentAnim.SetInteger( "Idle_Type_Position", (int)idle_position_on_exit );
			}
		}

		// Change the clip plane.
		Singleton<WrestlerFightCamera>.Instance.SetClipPlane( UseWideClipPlane );

		// Check the player turn.
        bool isP2Cam = false;
		bool isP2 = false;
		// M_Idle never flips, so the idle state always shows the default side.
		if( stateInfo.IsName( "M_Idle" ) == false && Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.CurrentPlayer.Type == PlayerType.Opponent )
		{
			// Change the skybox.
			if(Singleton<WrestlerFightController>.HasInstance) {
				Singleton<WrestlerFightController>.Instance.FlipEnvironment( true );
			}
            isP2 = true;

            // Flags are inverted here: leaving UseP2Cam off is what sets the flipped camera for
            // the opponent's turn.
            if (UseP2Cam == false)
            {
                isP2Cam = true;
            }
        }

		// Set the cam player.
		if( isP2Cam )
		{
			animator.SetFloat( "Attacker_Var", 1 );

            if(Singleton<WrestlerFightController>.HasInstance)
            {
                Singleton<WrestlerFightController>.Instance.FlipCamera(true);
            }
			if(Singleton<WrestlerFightPreview>.HasInstance) {
				Singleton<WrestlerFightPreview>.Instance.FlipCamera(true);
			}
			// Returning early means Camera_Use_Scale keeps its previous value for flipped states.
			return;
		}
		else
		{
			if(Singleton<WrestlerFightController>.HasInstance) {
				Singleton<WrestlerFightController>.Instance.FlipCamera(false);
				// The environment is unflipped only when it is not the opponent's turn, so a
				// flipped skybox survives while UseP2Cam is set.
				if( isP2 == false ) {
					Singleton<WrestlerFightController>.Instance.FlipEnvironment( false );
				}
			}
			if(Singleton<WrestlerFightPreview>.HasInstance) {
				Singleton<WrestlerFightPreview>.Instance.FlipCamera(false);
				if( isP2 == false ) {
					Singleton<WrestlerFightPreview>.Instance.FlipEnvironment( false );
				}
			}
		}

		// Enable camera size scale (this is for punch cam)
		Singleton<WrestlerFightCamera>.Instance.Camera_Use_Scale = Use_Size_Scale;	
	}

	public override void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
	
	}

	public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
        // Only execute if the respective layer is used.
        if (animator.GetLayerWeight(layerIndex) == 0 && layerIndex != 0)
        {
            return;
        }

        // Reset the camera fade.
        if (DisableFade)
        {
            Singleton<WrestlerFightCamera>.Instance.EnableFade(true);
        }

        // Setup a layer change for the next state.
        if (ForceLayerChangeForNextState)
        {
            int currentPlayer = animator.GetInteger("Player_Turn_ID");
            // Player_Turn_ID is treated as 0 or 1; any other value maps to turn 0 and the player 1
            // layer.
            int nextTurn = (currentPlayer == 0) ? 1 : 0;

            if (nextTurn == 1)
            {
                Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(true);
            }
            else
            {
                Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(false);
            }
        }

        if (UnlockLayerAtEnd)
        {
            animator.SetBool("Lock_Layer", false);
        }

        // Disable camera size scale (this is for punch cam)
        if (Use_Size_Scale)
        {
            Singleton<WrestlerFightCamera>.Instance.Camera_Use_Scale = false;
        }
	}
}
