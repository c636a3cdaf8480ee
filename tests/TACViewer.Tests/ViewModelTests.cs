/*
 * Checks base behaviour that view models inherit: DisposableVM runs OnDispose once and sets
 * Disposed only after that call, SetField raises PropertyChanged only when the value changes and
 * names the calling member, and TaskHelper hands a background job's exception, from a throw or a
 * cancellation, to its callback. The background tests wait on events with a ten-second limit, so a
 * hang fails the test instead of blocking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TACResources;
using TACResources.ViewModels;
using Xunit;

namespace TACViewer.Tests
{
	public class ViewModelTests
	{
		private class CountingVM : DisposableVM
		{
			private int _value;

			public int DisposeCount { get; private set; }
			public bool DisposedDuringOnDispose { get; private set; }

			public int Value
			{
				get { return _value; }
				set { SetField(ref _value, value); }
			}

			public void Touch()
			{
				OnPropertyChanged();
			}

			protected override void OnDispose()
			{
				DisposeCount++;
				// Read before base.OnDispose, to record whether Disposed is already set while the
				// override runs.
				DisposedDuringOnDispose = Disposed;
				base.OnDispose();
			}
		}

		[Fact]
		public void DisposeRunsOnDisposeOnceAndMarksDisposedAfterwards()
		{
			var vm = new CountingVM();
			vm.Dispose();
			vm.Dispose();
			Assert.Equal(1, vm.DisposeCount);
			// Overrides test !Disposed while releasing (e.g. to unhook handlers once).
			Assert.False(vm.DisposedDuringOnDispose);
			Assert.True(vm.Disposed);
		}

		[Fact]
		public void SetFieldRaisesOnlyOnChangeWithCallerName()
		{
			var vm = new CountingVM();
			var raised = new List<string>();
			vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
			vm.Value = 1;
			// Setting the same value again raises nothing, and Touch raises the event with its own
			// member name.
			vm.Value = 1;
			vm.Touch();
			Assert.Equal(new[] { "Value", "Touch" }, raised);
		}

		[Fact]
		public void RunAsyncHandsTheWorkExceptionToTheCallback()
		{
			Exception received = null;
			using (var done = new ManualResetEventSlim())
			{
				TaskHelper.RunAsync(() => { throw new InvalidOperationException("boom"); }, ex => { received = ex; done.Set(); }, false);
				Assert.True(done.Wait(10000));
			}
			Assert.IsType<InvalidOperationException>(received);
		}

		[Fact]
		public void CancellingStopsTheCancellableThread()
		{
			Exception received = null;
			bool finished = false;
			using (var started = new ManualResetEventSlim())
			using (var done = new ManualResetEventSlim())
			using (var cts = new CancellationTokenSource())
			{
				TaskHelper.RunWithCancellableThread(() =>
				{
					started.Set();
					// The sleep is longer than the ten-second waits, so the test finishes in time
					// with finished still false only if cancelling stops this thread.
					Thread.Sleep(20000);
					finished = true;
				}, ex => { received = ex; done.Set(); }, cts, false);
				Assert.True(started.Wait(10000));
				cts.Cancel();
				Assert.True(done.Wait(10000));
			}
			Assert.False(finished);
			Assert.IsType<OperationCanceledException>(received);
		}
	}
}
