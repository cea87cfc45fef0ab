/*
 * Contract for effects that edit UI mesh vertices passed in through a Unity VertexHelper.
 */
using UnityEngine.UI;

namespace UIFramework
{
	public interface IVertexEffect
	{
		void ModifyMesh( VertexHelper vh );
	}
}
