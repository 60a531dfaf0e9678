using System;
using System.Threading;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Lets the compiler emit module initializers on .NET Framework, which lacks this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Tests
{
	/// <summary>
	/// Mono's WinForms sends every WindowsFormsSynchronizationContext.Post (a BackgroundWorker's
	/// completion, for one) to a single control, made on the first thread that touches WinForms.
	/// Before any test runs, this makes that control on a thread that keeps pumping messages, so a
	/// form run later on a thread of its own still gets its completions, whichever test came first.
	/// </summary>
	internal static class WinFormsThread
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Start()
		{
			var ready = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				try
				{
					SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
				}
				catch (Exception)
				{
					return; // no display: the tests that need one fail on their own
				}
				finally
				{
					ready.Set();
				}
				Application.Run();
			}) { IsBackground = true, Name = "WinForms" };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.Wait();
		}
	}
}
