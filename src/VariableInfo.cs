/*
 * Holds a declared variable together with the name it is inherited from and its namespace, and
 * copies the variable's initial expression into a writable field that can be replaced without
 * touching the variable.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DocExport
{
  internal class VariableInfo
  {

    public readonly IVariable Variable;
    public readonly string InheritedFrom;

    public IExpression ExpInitialValue;

    public readonly string Namespace;

    internal VariableInfo(IVariable variable, string stInheritedFrom, string stNamespace)
    {
      Variable = variable;
      InheritedFrom = stInheritedFrom;
      ExpInitialValue = variable.Initial;
      Namespace = stNamespace;
    }
  }
}
