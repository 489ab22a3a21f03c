/*
 * Movement states that the controller's State setter announces through events.
 */
namespace Friends2d {
public enum CharacterState
{
	IDLE, WALKING, RUNNING, SLIDING, JUMPING, FALLING, HOLDING, CLIMBING, WALL_JUMPING
}
}
