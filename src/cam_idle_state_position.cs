/// <summary>
/// The idle pose a camera state leaves the camera and ring animators in (CameraAnimSmb writes the
/// value to Idle_Type_Cam and Idle_Type). Other values are the animators' pose numbers, set on the
/// states; none writes nothing.
/// </summary>
public enum cam_idle_state_position
{
	none = -1
}
