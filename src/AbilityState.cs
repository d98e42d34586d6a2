using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

/// <summary>
/// One move of a side in a running match: the move card (Item), whose side owns it, and how much
/// of its meter is charged. A move is used once its meter reaches its cost.
/// </summary>
public class AbilityState
{
	private int m_Cooldown;

	public AbilityItem Item { get; private set; }

	public PlayerType Owner { get; private set; }

	/// <summary>
	/// The charge in the meter, from 0 to GetMaxFillAmount().
	/// </summary>
	public float CostFilled { get; set; }

	/// <summary>
	/// True for a consumable's move, made for one use in this match.
	/// </summary>
	public bool IsForced { get; private set; }

	/// <summary>
	/// A move of owner built from its card. isForced marks a move forced on the side (a consumable);
	/// a PlayerState given as player is the side the move belongs to.
	/// </summary>
	public static AbilityState Create(PlayerType owner, AbilityItem item, bool isForced, PlayerState player)
	{
		AbilityState state = new AbilityState();
		state.Owner = owner;
		state.Item = item;
		state.IsForced = isForced;
		state.CostFilled = 0f;
		return state;
	}

	/// <summary>
	/// The charge needed to use the move: the card's cost after the owner's cost reductions
	/// (boosts and links), never below 1.
	/// </summary>
	public int GetLinkBasedCost()
	{
		if (Item == null)
		{
			return 0;
		}
		int cost = Singleton<BoostController>.Instance.ApplyAbilityCostReduce(Owner, Item.Cost1);
		return cost < 1 ? 1 : cost;
	}

	/// <summary>
	/// The most the meter holds; the same as the cost.
	/// </summary>
	public int GetMaxFillAmount()
	{
		return GetLinkBasedCost();
	}

	/// <summary>
	/// Adds amount (negative drains) and keeps the charge within the meter.
	/// </summary>
	public void FillAbilityMeter(int amount)
	{
		CostFilled = ClampCostFilled((int)CostFilled + amount);
	}

	public int ClampCostFilled(int amount)
	{
		int max = GetMaxFillAmount();
		if (amount > max)
		{
			amount = max;
		}
		if (amount < 0)
		{
			amount = 0;
		}
		return amount;
	}

	/// <summary>
	/// Charged to its cost and not cooling down.
	/// </summary>
	public bool CanBeUsed()
	{
		return Item != null && m_Cooldown <= 0 && (int)CostFilled >= GetLinkBasedCost();
	}

	/// <summary>
	/// Spends the charge.
	/// </summary>
	public void Use()
	{
		CostFilled = 0f;
	}

	public void DecrementCooldown()
	{
		if (m_Cooldown > 0)
		{
			m_Cooldown--;
		}
	}

	public bool IsFinisher()
	{
		return HasType(AbilityType.Finisher);
	}

	public bool IsSubmission()
	{
		return HasType(AbilityType.Submission);
	}

	public bool IsDefensive()
	{
		return HasType(AbilityType.Defensive);
	}

	private bool HasType(AbilityType type)
	{
		return Item != null && Item.Form != null && (Item.Form.abilityType & type) == type;
	}

	/// <summary>
	/// Runs the move's script for a trigger with the given parameters.
	/// </summary>
	public object CallScriptFunction(ScriptTriggerType trigger, Dictionary<string, object> fnParams = null)
	{
		return CallScriptFunction(trigger, null, fnParams);
	}

	/// <summary>
	/// Runs a trigger script (a public static method of AbilityTriggerScript, taking the values
	/// dictionary) with this move as the current ability: the move's own TriggerScript, or the
	/// script row given (a trap's or countdown's), which is also passed as "TriggerScriptData".
	/// </summary>
	public object CallScriptFunction(ScriptTriggerType trigger, object scriptData, Dictionary<string, object> fnParams)
	{
		if (Item == null || Item.Form == null)
		{
			return null;
		}
		TriggerScriptData row = scriptData as TriggerScriptData;
		string scriptName = row != null ? row.ID : Item.Form.TriggerScript;
		MethodInfo method = string.IsNullOrEmpty(scriptName) ? null : typeof(AbilityTriggerScript).GetMethod(scriptName);
		if ((object)method == null)
		{
			return null;
		}

		Dictionary<string, object> values = ScriptValues(trigger);
		values["TriggerScriptData"] = scriptData;
		if (fnParams != null)
		{
			foreach (KeyValuePair<string, object> pair in fnParams)
			{
				values[pair.Key] = pair.Value;
			}
		}

		WPGame.Instance.currentAbilityState = this;
		try
		{
			return method.Invoke(null, new object[] { values });
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			return null;
		}
	}

	/// <summary>
	/// The values a script of this move reads (AbilityScriptArgsKey): the trigger, the move's name
	/// and help text, this move, not as a secondary effect, and its bounds TriggerMinValN and
	/// TriggerMaxValN with valN between them by the move's level (LevelGrowth; the lower bound
	/// when they are not both numbers).
	/// </summary>
	public Dictionary<string, object> ScriptValues(ScriptTriggerType trigger)
	{
		AbilityData form = Item.Form;
		Dictionary<string, object> values = new Dictionary<string, object>();
		values[AbilityScriptArgsKey.TriggerType.ToString()] = trigger;
		values[AbilityScriptArgsKey.AbilityName.ToString()] = form.Name;
		values[AbilityScriptArgsKey.Instructions.ToString()] = form.Instructions;
		values[AbilityScriptArgsKey.AbilityState.ToString()] = this;
		values[AbilityScriptArgsKey.Secondly.ToString()] = false;
		values[AbilityScriptArgsKey.GemMatch.ToString()] = null;
		for (int i = 0; i < form.TriggerMinVals.Length; i++)
		{
			object min = form.TriggerMinVals[i];
			object max = form.TriggerMaxVals[i] ?? min;
			values["TriggerMinVal" + (i + 1)] = min;
			values["TriggerMaxVal" + (i + 1)] = max;
			values["val" + (i + 1)] = ValueByLevel(min, max, Item.LevelGrowth);
		}
		return values;
	}

	private static object ValueByLevel(object min, object max, float growth)
	{
		if (min is int && max is int)
		{
			return (int)System.Math.Round((int)min + ((int)max - (int)min) * growth);
		}
		if ((min is int || min is float) && (max is int || max is float))
		{
			float low = System.Convert.ToSingle(min), high = System.Convert.ToSingle(max);
			return low + (high - low) * growth;
		}
		return min;
	}
}
