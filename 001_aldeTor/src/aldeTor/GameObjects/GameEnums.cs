/*
 * Movement directions with Dir_Count (4) trailing for sizing, the two movement axes, and the
 * wizard phases.
 */
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Scripting;

using aldeTor.GameObjects;

namespace aldeTor.GameObjects
{
	public enum MoveDir
	{
		Left = 0,
		Right,
		Up,
		Down,
		Dir_Count,
	};

	public enum MovementAxis
	{
		Horz = 0,
		Vert = 1,
	};

	public enum WizardState
	{
		Appearing = 0,
		Attacking,
		Disappearing,
	};
}
