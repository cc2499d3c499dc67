/*
 * Sets a property on a WinForms control from any thread. The property is named by a lambda and
 * checked by reflection. A call made off the control's UI thread re-enters itself through
 * Control.Invoke before the value is set by reflection.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace marc_sql_explorer
{
	public static class ControlExtension
	{
		public static void SetPropertyThreadSafe<TResult>(this Control @this, System.Linq.Expressions.Expression<Func<TResult>> property, TResult value)
		{
			var propertyInfo = ((property.Body as System.Linq.Expressions.MemberExpression).Member as PropertyInfo);
			
			if (propertyInfo == null ||
			    !@this.GetType().IsSubclassOf(propertyInfo.ReflectedType) ||
			    @this.GetType().GetProperty(propertyInfo.Name, propertyInfo.PropertyType) == null)
			{
				throw new ArgumentException("The lambda expression 'property' must reference a valid property on this Control.");
			}

			if (@this.InvokeRequired)
			{
				// Invoke runs this same method on the thread that owns the control and blocks
				// until it finishes; there InvokeRequired is false, so the recursion ends in the
				// else branch.
				@this.Invoke(new SetPropertyThreadSafeDelegate<TResult>(ControlExtension.SetPropertyThreadSafe), new object[] { @this, property, value });
			}
			else
			{
				@this.GetType().InvokeMember(propertyInfo.Name, BindingFlags.SetProperty, null, @this, new object[] { value });
			}
		}
		
		private delegate void SetPropertyThreadSafeDelegate<TResult>(Control @this, 
		                                                             System.Linq.Expressions.Expression<
		                                                             Func<TResult>> property, TResult value);
	}
}
