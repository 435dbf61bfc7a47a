using System;

namespace E2Explorer
{
	/// <summary>
	/// What a ticker parameter takes from the user: a user name or a user search option.
	/// </summary>
	public enum ParameterType
	{
		UserName,
		UserSearchOption
	}

	/// <summary>
	/// Marks a ticker property as a request parameter that can be generated from user input, or,
	/// constructed with false, as one that cannot.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class TickerGeneratableAttribute : Attribute
	{
		private bool isGeneratable;
		private ParameterType parameterType;

		public TickerGeneratableAttribute(bool isGeneratable)
		{
			this.isGeneratable = isGeneratable;
		}

		public TickerGeneratableAttribute(ParameterType parameterType)
		{
			this.isGeneratable = true;
			this.parameterType = parameterType;
		}

		public bool IsGeneratable
		{
			get { return isGeneratable; }
		}

		public ParameterType ParameterType
		{
			get { return parameterType; }
		}
	}
}
