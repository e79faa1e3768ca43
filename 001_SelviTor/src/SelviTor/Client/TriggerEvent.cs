/*
 * Timed animator state behaviour that calls a method by name on a chosen client script when it
 * fires. Trigger resolves the target: global clients come from the ClientHandler singleton and its
 * MetaClient, and scene scripts come from the animator's own object or, for chests, a parent.
 * GetParameters turns the serialized Parameter list into boxed arguments in list order. It then
 * passes MethodName and those arguments to TryDispatch.
 */
using System;
using UnityEngine;
using SelviTor.UI;
using SelviTor.Utility;
using SelviTor.Client.Battle;

namespace SelviTor.Client
{
	public class TriggerEvent : TimedBehaviour
	{
		[Serializable]
		public class Parameter
		{
			public enum ParameterTypes
			{
				Boolean,
				String,
				Float,
				Int
			}
			public ParameterTypes ParameterType;
			public bool Boolean;
			public string String;
			public float Float;
			public int Int;
		}
		
		public enum TargetScripts
		{
			ClientHandler,
			MetaClient,
			InventoryClient,
			FusionClient,
			EvolveClient,
			BattleClient,
			ProgressBar,
			SummonClient,
			BattleActor,
			RuneElement,
			BattleChest,
			GameCard
		}

		public string MethodName;
		public TargetScripts TargetScript;
		public Parameter[] Parameters;

		private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

		protected override void Trigger (Animator animator)
		{
			// MetaClient is read once here because the Evolve, Fusion, Inventory and Summon
			// targets are all reached through it.
			MetaClient meta = clientHandler.MetaClient;
			base.Trigger(animator);

			object targetScript = null;
			switch (TargetScript)
			{
				case TargetScripts.BattleClient:
					targetScript = clientHandler.BattleClient;
					break;
				case TargetScripts.ClientHandler:
					targetScript = clientHandler;
					break;
				case TargetScripts.EvolveClient:
					targetScript = meta.EvolveClient;
					break;
				case TargetScripts.FusionClient:
					targetScript = meta.FusionClient;
					break;
				case TargetScripts.InventoryClient:
					targetScript = meta.InventoryClient;
					break;
				case TargetScripts.SummonClient:
					targetScript = meta.SummonClient;
					break;
				case TargetScripts.MetaClient:
					targetScript = clientHandler.MetaClient;
					break;
				// Any value without its own case falls through to this lookup, which tries a
				// ProgressBar and then a SubBar on the animator's object.
				case TargetScripts.ProgressBar:
				default:
					targetScript = animator.GetComponent<ProgressBar>();
					if (targetScript == null)
					{
						targetScript = animator.GetComponent<SubBar>();
					}
					break;
				case TargetScripts.BattleActor:
					targetScript = animator.GetComponent<BattleActor>();
					break;
				case TargetScripts.RuneElement:
					targetScript = animator.GetComponent<RuneElement>();
					break;
				case TargetScripts.BattleChest:
					// Chests are looked up on the animator's object and its ancestors, unlike the
					// other scene targets, which are looked up on the object itself.
					targetScript = animator.GetComponentInParent<BattleChest>();
					break;
				case TargetScripts.GameCard:
					targetScript = animator.GetComponent<GameCard>();
					break;
			}

			object[] parameters = GetParameters();
			targetScript.TryDispatch(MethodName, parameters);
		}

		private object[] GetParameters()
		{
			// The output array matches Parameters one to one, so argument order follows the order
			// of the entries in the list.
			object[] parameters = new object[Parameters.Length];
			int i = 0;
			foreach (Parameter parameter in Parameters) {
				switch (parameter.ParameterType) {
					case Parameter.ParameterTypes.Boolean :
						parameters[i] = parameter.Boolean;
						break;
					case Parameter.ParameterTypes.Float :
						parameters[i] = parameter.Float;
						break;
					case Parameter.ParameterTypes.Int :
						parameters[i] = parameter.Int;
						break;
					case Parameter.ParameterTypes.String :
						parameters[i] = parameter.String;
						break;
				}

				i++;
			}

			return parameters;
		}
	}
}
