/// <summary>
/// Reports UI-thread exceptions and logs error text. OnThreadException traces each exception and
/// then shows a dialog chosen by its type: a transform error form, a compile error form or a
/// general exception form. LogError traces a message and appends it, between separator lines, to a
/// time-stamped file in the user's documents folder.
/// </summary>
internal static class ExceptionHandler
{
	private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
	{
		// With no open form there is nowhere to marshal the call, so the exception is neither
		// traced nor shown.
		if (System.Windows.Forms.Application.OpenForms.Count <= 0)
		{
			return;
		}
		if (System.Windows.Forms.Application.OpenForms[0].InvokeRequired)
		{
			// Re-posts this handler onto the first form's thread, so the dialogs are created on
			// the UI thread.
			System.Windows.Forms.Application.OpenForms[0].BeginInvoke(new System.Action<object, System.Threading.ThreadExceptionEventArgs>(ExceptionHandler.OnThreadException), new object[] { sender, e });
			return;
		}
		System.Exception exception = e.Exception;
		if (exception != null)
		{
			Belverel.DataSync.ExceptionWrapper<System.Exception> exceptionWrapper = new Belverel.DataSync.ExceptionWrapper<System.Exception>(exception);
			System.Diagnostics.Trace.TraceError(exceptionWrapper.FormattedMessage);
			// The specific types are checked before the general form, and each branch returns
			// after its dialog closes.
			Belverel.DataSync.Engine.DataTransformException dataTransformException = exception as Belverel.DataSync.Engine.DataTransformException;
			if (dataTransformException != null)
			{
				using (DataTransformErrorForm errorForm = new DataTransformErrorForm(new Belverel.DataSync.ExceptionWrapper<Belverel.DataSync.Engine.DataTransformException>(dataTransformException)))
				{
					errorForm.ShowDialog();
					return;
				}
			}
			Belverel.DataSync.CompileException ex = exception as Belverel.DataSync.CompileException;
			if (ex != null)
			{
				using (System.Windows.Forms.Form form = new CompileErrorForm(ex)
				{
					Text = exception.Message
				})
				{
					form.ShowDialog();
					return;
				}
			}
			using (ExceptionForm exceptionForm = new ExceptionForm(exceptionWrapper))
			{
				exceptionForm.ShowDialog();
			}
		}
	}

	public static void LogError(string message)
	{
		// File and trace failures derived from SystemException are swallowed, so logging does not
		// throw them to the caller.
		try
		{
			System.Diagnostics.Trace.TraceError(message);
			using (System.IO.StreamWriter streamWriter = System.IO.File.AppendText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), string.Format(au.xg(1698905770), System.DateTime.Now))))
			{
				streamWriter.WriteLine(System.DateTime.Now);
				streamWriter.WriteLine(au.xg(1698905395));
				streamWriter.WriteLine(message);
				streamWriter.WriteLine(au.xg(1698905395));
				streamWriter.WriteLine();
			}
		}
		catch (System.SystemException)
		{
		}
	}
}
