namespace Image3D_2
{	/// <summary>
	/// A callback interface for calculations. Methods like flow and smooth will often not return
	/// for a long time, and thus the user wishes to have a progress bar and abortion facility.
	/// </summary>
	public interface IProgressCallback
	{	void Begin(int minimum, int maximum);
		void Begin();
		void SetRange(int minimum, int maximum);
		void SetText(string text);
		void StepTo(int val);
		void Increment(int val);
		/// <summary>
		/// Long calculations should check this flag and stop when it is true.
		/// </summary>
		bool IsAborting { get; }
		void End();
	}
}
