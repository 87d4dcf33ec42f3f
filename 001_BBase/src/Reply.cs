namespace BBase {
	/// <summary>
	/// 方法执行结果对象
	/// </summary>
	public class Reply {
		/// <summary>
		/// 正确的执行结果对象
		/// </summary>
		public readonly static Reply Default = new Reply(true);

		//执行结果
		private bool m_result;

		//错误代码
		private int m_errorCode;

		//错误信息
		private string m_errorMessage;

		/// <summary>
		/// 执行结果
		/// </summary>
		public bool Result {
			get { return m_result; }
		}

		/// <summary>
		/// 错误代码
		/// </summary>
		public int ErrorCode {
			get { return m_errorCode; }
		}

		/// <summary>
		/// 错误信息
		/// </summary>
		public string ErrorMessage {
			get { return m_errorMessage; }
		}

		/// <summary>
		/// 初始化Reply类对象
		/// </summary>
		/// <param name="result">执行结果</param>
		protected Reply(bool result)
			: this(result, 0, string.Empty) {
		}

		/// <summary>
		/// 初始化Reply类对象
		/// </summary>
		/// <param name="errorMessage">错误信息</param>
		public Reply(string errorMessage)
			: this(false, -1, errorMessage) {
		}

		/// <summary>
		/// 初始化Reply类对象
		/// </summary>
		/// <param name="errorCode">错误代码</param>
		/// <param name="errorMessage">错误信息</param>
		public Reply(int errorCode, string errorMessage)
			: this(false, errorCode, errorMessage) {
		}

		/// <summary>
		/// 初始化Reply类对象
		/// </summary>
		/// <param name="result">执行结果</param>
		/// <param name="errorCode">错误代码</param>
		/// <param name="errorMessage">错误信息</param>
		protected Reply(bool result, int errorCode, string errorMessage) {
			// Every Reply(bool) success, including Default, has code 0 and an empty message.
			m_result = result;
			m_errorCode = errorCode;
			m_errorMessage = errorMessage;
		}
	}
}
