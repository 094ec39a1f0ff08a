using System;
using System.Collections.Generic;
using Rebar.Saving.SerializationReflection;

namespace Rebar.Saving
{
	/// <summary>
	/// Base of the save data classes. Validation, the trivial-data test, comparison and the list of
	/// differences all walk the members that are saved (see SerializedMembers), each through the
	/// checks its attributes and its type's TypeInfo give.
	/// </summary>
	[Serializable]
	public class ReflectionSerializable
	{
		private List<KeyValuePair<string, SerializedMember>> Members
		{
			get { return SerializedMembers.Get(GetType()); }
		}

		/// <summary>
		/// False when any member fails its check, e.g. a null member that is not [Optional].
		/// </summary>
		public virtual bool Validate()
		{
			foreach (KeyValuePair<string, SerializedMember> member in Members)
			{
				if (!member.Value.Validate(member.Value.Getter(this)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True when any member holds other than its trivial value (its [TrivialValue], else the
		/// default of its type). Members marked [IgnoreNonTrivialValue] never count.
		/// </summary>
		public virtual bool HasNontrivialData()
		{
			foreach (KeyValuePair<string, SerializedMember> member in Members)
			{
				if (!member.Value.AlwaysTrivial && !member.Value.IsTrivial(member.Value.Getter(this)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Members marked [IgnoreDifferences] are not compared.
		/// </summary>
		public virtual bool DiffersFrom(ReflectionSerializable other)
		{
			if (other == null || other.GetType() != GetType())
			{
				return true;
			}
			foreach (KeyValuePair<string, SerializedMember> member in Members)
			{
				if (!member.Value.IgnoreDifferences && member.Value.DiffersFrom(member.Value.Getter(this), member.Value.Getter(other)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds one Difference per changed value under prefix, original value first.
		/// </summary>
		public virtual void CollectDifferences(ReflectionSerializable original, List<Difference> differences, string prefix, CollectDifferencesContext context)
		{
			if (original == null || original.GetType() != GetType())
			{
				Difference.AddNewIfDifferent(differences, prefix, null, original, this);
				return;
			}
			foreach (KeyValuePair<string, SerializedMember> member in Members)
			{
				if (!member.Value.IgnoreDifferences)
				{
					member.Value.CollectDifferences(member.Value.Getter(this), member.Value.Getter(original), differences, prefix, member.Key, context);
				}
			}
		}
	}
}
