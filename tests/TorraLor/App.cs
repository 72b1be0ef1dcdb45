using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ECoS;
using Xunit;

namespace TorraLor.Tests.Forms
{
	/// <summary>
	/// The GUI tests share one collection: they run one after the other, all their forms on
	/// UiThread, against the stand-in on port 15471 (MainForm's port).
	/// </summary>
	[CollectionDefinition("Gui", DisableParallelization = true)]
	public class GuiCollection
	{
	}

	/// <summary>
	/// One thread for every form of the tests: Mono's WinForms keeps a form on the thread that made
	/// it, so each test hands its body to this thread.
	/// </summary>
	internal static class UiThread
	{
		private static readonly BlockingCollection<Action> s_Work = new BlockingCollection<Action>();

		static UiThread()
		{
			Thread thread = new Thread(() =>
			{
				foreach (Action action in s_Work.GetConsumingEnumerable())
					action();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void Run(Action body)
		{
			ExceptionDispatchInfo error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			s_Work.Add(() =>
			{
				try
				{
					body();
				}
				catch (Exception e)
				{
					error = ExceptionDispatchInfo.Capture(e);
				}
				finally
				{
					done.Set();
				}
			});
			if (!done.Wait(TimeSpan.FromSeconds(120)))
				throw new TimeoutException("the UI thread hangs");
			if (error != null)
				error.Throw();
		}
	}

	/// <summary>
	/// The running program: the stand-in on 127.0.0.1:15471 (host.ini beside TorraLor.exe names
	/// 127.0.0.1) and a shown MainForm. Message boxes are answered by a timer of the UI thread (it
	/// ticks in their modal loops, also for boxes shown on the worker thread) and kept in Boxes.
	/// </summary>
	internal sealed class App : IDisposable
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public readonly EcosServer Station;
		public readonly MainForm Main;
		/// <summary>Text of every message box shown, as "caption: text".</summary>
		public readonly List<string> Boxes = new List<string>();
		/// <summary>The answer given to the next boxes.</summary>
		public DialogResult Answer = DialogResult.OK;
		private readonly System.Windows.Forms.Timer m_BoxTimer = new System.Windows.Forms.Timer();
		private readonly HashSet<Form> m_Answered = new HashSet<Form>();

		public App()
		{
			Station = new EcosServer();
			Station.Start(EcosServer.DefaultPort);
			m_BoxTimer.Interval = 20;
			m_BoxTimer.Tick += AnswerBoxes;
			m_BoxTimer.Start();
			Main = new MainForm();
			Main.Show();
			Application.DoEvents();
		}

		public T Get<T>(string field)
		{
			return (T)typeof(MainForm).GetField(field, Private).GetValue(Main);
		}

		public object Call(string method, params object[] args)
		{
			return Call(Main, method, args);
		}

		public static object Call(object target, string method, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(method, Private).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>Raises a control's own event (OnMouseDown, OnMouseUp, ...).</summary>
		public static void Raise(Control control, string onEvent, EventArgs args)
		{
			typeof(Control).GetMethod(onEvent, Private).Invoke(control, new object[] { args });
		}

		public void Click(string button)
		{
			Get<Button>(button).PerformClick();
		}

		public global::CGObjects.ECoSLok Lok
		{
			get { return Get<global::CGObjects.ECoSLok>("m_Lok"); }
		}

		/// <summary>Clicks Init and waits for the lists.</summary>
		public void Init()
		{
			Click("m_Button_Init");
			PumpUntil(() => Get<ComboBox>("m_ComboBox_Lok").Items.Count > 0 && Get<Button>("m_Button_Init").Text == "Deinit", "Init");
		}

		/// <summary>Runs the message loop until the condition holds (10 s at most).</summary>
		public void PumpUntil(Func<bool> condition, string what)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.UtcNow > end)
					throw new TimeoutException(what + " did not happen; boxes: " + string.Join(" | ", Boxes));
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Waits until every request has its reply and the events behind them are handled: the
		/// worker thread hands them to the form with Control.Invoke, which would wait forever for a
		/// UI thread that is blocked in Deinit (CGCom.Stop waits for the worker).
		/// </summary>
		public void Settle()
		{
			global::CGController.CGControl control = Get<global::CGController.CGControl>("m_ECoSControl");
			PumpUntil(() => control == null || control.CGCom == null || control.CGCom.Idle, "idle");
			DateTime end = DateTime.UtcNow.AddMilliseconds(150);
			while (DateTime.UtcNow < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>Waits until the stand-in holds the value.</summary>
		public void PumpUntilStation(int id, string key, string value)
		{
			PumpUntil(() => Station.GetValue(id, key) == value, string.Format("{0} {1}[{2}] (is {3})", id, key, value, Station.GetValue(id, key)));
		}

		private void AnswerBoxes(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.GetType().Name != "MessageBoxForm" || !form.IsHandleCreated || m_Answered.Contains(form))
					continue;
				m_Answered.Add(form);
				object text = form.GetType().GetField("msgbox_text", Private).GetValue(form);
				Boxes.Add(form.Text + ": " + text);
				Form box = form;
				DialogResult answer = Answer;
				box.BeginInvoke(new MethodInvoker(() => box.DialogResult = answer));
				return;
			}
		}

		public void Dispose()
		{
			try
			{
				if ((bool)Call("ECOS_Connected"))
				{
					Settle();
					Call("ECOS_Deinit");
				}
				Main.Dispose();
			}
			finally
			{
				m_BoxTimer.Dispose();
				Station.Stop();
			}
		}
	}
}
