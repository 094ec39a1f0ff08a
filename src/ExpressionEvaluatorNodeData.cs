using System;
using Rebar.Util;

/// <summary>
/// Outputs the value of an expression over the save game's variables; ObleViaNodePrefab.SetContexts
/// gives it the contexts. Local picks the current run's variables, else the lifetime ones.
/// </summary>
[Serializable]
[NodeWindow("Expression")]
public class ExpressionEvaluatorNodeData : ChoosableNodeData
{
	[NodeInput]
	public string Expression = "0";

	[NodeInput]
	public bool Local;

	public EvaluatorVariables GlobalContext;
	public EvaluatorVariables LocalContext;

	[NodeOutput]
	public float Result
	{
		get
		{
			EvaluatorExpression expr = ExpressionParser.ParseInfixToExpression(Expression);
			if(expr == null)
				return 0;
			return (float)expr.GetValue(Local ? LocalContext : GlobalContext);
		}
		set{}
	}
}
