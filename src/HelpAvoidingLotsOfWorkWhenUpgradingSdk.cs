/*
 * Recognises a generic variable section by its operator code and a generic variable by two flag
 * bits, comparing with fixed constants; DeclarationModel uses the operator test when classifying
 * keyword tokens.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

//  Helpers - Solve conflict with external depandencies before upgrade to a newer ELREVIA SDK version

namespace PELTELOR.ElreVia.DocExport
{
	internal static class HelpAvoidingLotsOfWorkWhenUpgradingSdk
	{
		internal static bool IsOperatorVarGeneric(Operator op)
		{
			const Operator VarGenericOperator = (Operator)0x118;

			if (op == VarGenericOperator)
				return true;

			return false;
		}

		internal static bool HasVariableFlagGeneric(IVariable var)
		{
			const long VarGenericFirstFlag = 0x20000000000L;
			const long VarGenericSecondFlag = 0x40000000000L;

			// Variables that do not implement _IVariable2 have no Flags to test and give false.
			if (var is _IVariable2 var2)
			{
				long flags = unchecked((long)var2.Flags);
				// Either bit alone is enough.
				if ((flags & VarGenericFirstFlag) > 0 || (flags & VarGenericSecondFlag) > 0)
					return true;
			}

			return false;
		}
	}
}
