/*
 * Declares a marker attribute that can be applied once to an assembly and carries no data.
 */
using System;
using System.Dynamic;
using System.Reflection;

namespace System.Diagnostics.Contracts
{
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
  sealed class ContractDeclarativeAssemblyAttribute : Attribute
  {
    public ContractDeclarativeAssemblyAttribute()
      : base()
    {
    }
  }
}
