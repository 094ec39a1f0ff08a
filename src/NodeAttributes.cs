/*
 * Attributes that mark node data members as inputs, outputs, locals or collections, toggles that
 * hide other members by name, and a class-level window title.
 */
using System;

public abstract class NodeAttribute : Attribute {
	public bool Editable;
	public string DisplayName;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NodeCollectionAttribute : NodeAttribute {
	public Type NodeDataType;

	public NodeCollectionAttribute() {
		Editable = true;
	}
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NodeInputAttribute : NodeAttribute {
	public NodeInputAttribute() {
		Editable = true;
	}
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NodeLocalAttribute : NodeAttribute {
	public NodeLocalAttribute() {
		Editable = true;
	}
}

/// <summary>
/// Not a NodeAttribute, so it has no Editable flag; HideOn and HideOff name members by string, and
/// the names must match exactly.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NodeMemberToggleAttribute : Attribute {
	public string DisplayName;
	public string[] HideOn;	//Fields to hide if true
	public string[] HideOff;//Fields to hide if false
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NodeOutputAttribute : NodeAttribute {
	/// <summary>
	/// Outputs default to read-only, but a usage can still set Editable = true, as ArrayNodeData
	/// does.
	/// </summary>
	public NodeOutputAttribute() {
		Editable = false;
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class NodeWindowAttribute : Attribute {
	public readonly string WindowTitle;

	public NodeWindowAttribute(string windowTitle) {
		this.WindowTitle = windowTitle;
	}
}
