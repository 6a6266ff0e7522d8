/*
 * Adds a function kind and an abstract parameter list to an owned object. Only the six-argument
 * constructor sets FunctionType; the others leave it at InlineFunction, the enum's zero value.
 */
namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlFunction.
	/// </summary>
	public abstract class SqlFunction : SqlOwnerObject
	{
		public enum SqlFunctionType
		{
			InlineFunction,
			TableFunction,
			ScalarFunction
		}

		protected SqlObjectCollection _Parameters;
		protected SqlFunctionType _FunctionType;

		/// <summary>
		/// _Parameters is storage a subclass can return here.
		/// </summary>
		public abstract SqlObjectCollection Parameters { get; }
		
		public SqlFunctionType FunctionType
		{
			get { return _FunctionType; }
			set { _FunctionType = value; }
		}

		public SqlFunction( SqlDatabase database ) : base( database )
		{
		}

		public SqlFunction( SqlDatabase database, int id, string owner, string name ) : base( database, id, owner, name )
		{
		}

		public SqlFunction( SqlDatabase database, int id, string owner, string name, SqlObjectType type, SqlFunctionType functionType ) : base( database, id, owner, name, type )
		{
			FunctionType = functionType;
		}
	}
}
