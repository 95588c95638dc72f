namespace aldeTor.Helpers {
	/// <summary>
	/// What an ObjFieldSummary points at: a plain field, a property, an array slot or a dictionary
	/// entry.
	/// </summary>
	public enum ObjFieldType {
		Field,
		Property,
		ArrayElement,
		DictElement
	}
}
