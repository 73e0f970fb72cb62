// Stand-in for Photon PUN (Photon.Pun), the game's networking. This machine is the only client:
// PhotonView.RPC checks that the call fits a [PunRPC] method on the object, and the other
// clients (RpcTarget.Others) receive nothing.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
	public enum RpcTarget { Others }

	public class PunRPC : Attribute { }

	public class PhotonView : MonoBehaviour
	{
		public void RPC(string methodName, RpcTarget target, params object[] parameters)
		{
			MethodInfo method = gameObject.components
				.SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				.FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC)));
			if (method == null) throw new MissingMethodException($"RPC method '{methodName}' not found on {gameObject.name}");
			ParameterInfo[] wanted = method.GetParameters();
			bool fits = wanted.Length == parameters.Length && wanted.Select((p, i) =>
				parameters[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(parameters[i])).All(ok => ok);
			if (!fits) throw new ArgumentException($"RPC {methodName} called with arguments that don't fit its parameters");
		}
	}
}
