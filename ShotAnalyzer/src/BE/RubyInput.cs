/*
 * Carries the input for Ruby scripts: telnet, output text box, shooter, shot count, trace data,
 * shots and selected shot index. The Create methods return new empty typed lists, and
 * RunMathMethod calls a MathNet Statistics method by its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using ShotAnalyzer.BLL;
using GALVATRA.ShotAnalyzer.BE;
using MathNet.Numerics.Statistics;

namespace ShotAnalyzer.BE
{
	[Serializable]
	public class RubyInput
	{
		public RubyInput()
		{
		}
		public TelnetProvider Telnet { get; set; }
		public TextBox Output { get; set; }
		public Shooter Shooter { get; set; }
		public Int32 ShotCount { get; set; }
		public Dictionary<Int32, List<ElementTrace>> ElridexData { get; set; }
		public Dictionary<Int32, ElementTrace> Shots { get; set; }
		public Int32 SelectedShotIndex { get; set; }
		public List<Object> CreateObjectList()
		{
			return new List<Object>();
		}
		public List<Double> CreateDoubleList()
		{
			return new List<Double>();
		}
		public List<Int32> CreateIntList()
		{
			return new List<Int32>();
		}
		public List<Single> CreateSingleList()
		{
			return new List<Single>();
		}
		public Object RunMathMethod(String name, List<Object> param)
		{
			Type xType = typeof(MathNet.Numerics.Statistics.Statistics);
			// Only the name and the parameter count are matched; types are not. With overloads,
			// the first match in GetMethods order runs. The result is null if nothing matches.
			IEnumerable<MethodInfo> methods = xType.GetMethods().Where(n => n.Name == name);
			ParameterInfo[] pInfos;
			Object result;
			foreach (MethodInfo info in methods)
			{
				pInfos = info.GetParameters();
				if (pInfos.Count() == param.Count())
				{
					result = info.Invoke(null, param.ToArray());
					return result;
				}
			}
			return null;
		}
	}
}
