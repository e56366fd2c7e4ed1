#pragma warning disable 1591
// ReSharper disable UnusedMember.Global
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace JetBrains.Annotations
{
	using System;

	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature: 1 | 2 | 4
		/// = 7.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		/// <summary>Only entity marked with attribute considered used</summary>
		Access = 1,
		/// <summary>Indicates implicit assignment to a member</summary>
		Assign = 2,
		/// <summary>
		/// Indicates implicit instantiation of a type with fixed constructor signature.
		/// That means any unused constructor parameters won't be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,
		/// <summary>Indicates implicit instantiation of a type</summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered used implicitly when marked.
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default equals Itself = 1; C# enums may reference members declared later.
		/// </summary>
		Default = Itself,
		/// <summary>Members of entity marked with attribute are considered used</summary>
		Itself = 1,
		/// <summary>Entity marked with attribute and all its members considered used</summary>
		Members = 2,
		/// <summary>
		/// WithMembers is 1 | 2 = 3.
		/// </summary>
		WithMembers = Itself | Members
	}
}
// ReSharper restore CheckNamespace
