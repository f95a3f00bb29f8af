/*
 * Runs an IEnumerator on a MonoBehaviour inside a wrapper that can be cancelled and that reports
 * how the routine ended. Handler steps the inner enumerator itself and forwards each yielded value
 * to Unity. It stops when the inner routine finishes, when Cancel is called, or when the routine
 * yields a CoroutineResult, then it fills result and clears isInProccess. The Wait helpers are
 * frame loops that add a CoreManager delta on each frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace fs
{
    /// <summary>
    /// 携程返回值
    /// </summary>
    public class CoroutineResult
    {
		#region Type

        public enum Type
        {
            Invalid,
            Canceled,
            Completed,
            Error,
        }

		#endregion

		#region Public

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="type"></param>
		public CoroutineResult(Type type)
		{
			m_pType = type;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
		public CoroutineResult(Type type, Value value)
		{
			m_pType = type;
			m_pValue = value;
		}

		#endregion

		#region Properties

		/// <summary>
		/// 值
		/// </summary>
		public Value value
		{
			get
			{
				return m_pValue;
			}
		}

		/// <summary>
		/// 类型
		/// </summary>
		public Type type
		{
			get
			{
				return m_pType;
			}
		}

		/// <summary>
		/// 无效
		/// </summary>
		public static CoroutineResult invalid
		{
			get
			{
				// Each access builds a new instance, so compare results by their type, not by
				// reference.
				return new CoroutineResult(Type.Invalid);
			}
		}

		/// <summary>
		/// 取消
		/// </summary>
		public static CoroutineResult canceled
		{
			get
			{
				return new CoroutineResult(Type.Canceled);
			}
		}

		#endregion

		#region Fields
		private Type m_pType = Type.Invalid;
        private Value m_pValue = Value.invalid;

		#endregion
    }

    /// <summary>
    /// 携程
    /// </summary>
    public class Coroutine
    {
		#region Public

		/// <summary>
		/// 构造函数
		/// </summary>
		public Coroutine() {}

		/// <summary>
		/// 启动
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="coroutine"></param>
		/// <returns></returns>
		public static Coroutine StartCoroutineWithResult(MonoBehaviour obj, IEnumerator coroutine)
		{
			Coroutine result = new Coroutine();

			result.Start(obj, coroutine);
			return result;
		}

		/// <summary>
		/// 等待几秒(受逻辑Time.scale)
		/// </summary>
		/// <param name="seconds">秒数</param>
		/// <returns></returns>
		public static IEnumerator WaitForLogicSeconds(float seconds)
		{
			float endTime = 0;
        
			// Loops until the summed delta exceeds seconds, so it yields at least once even when
			// seconds is zero. With 0.05 seconds and a steady delta of 0.02, the sum goes 0.02,
			// 0.04, 0.06 and three frames pass.
			while (endTime <= seconds)
			{
				endTime += CoreManager.logicDeltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// 等待几秒(受真实Time.scale)
		/// </summary>
		/// <param name="seconds">秒数</param>
		/// <returns></returns>
		public static IEnumerator WaitForRealSeconds(float seconds)
		{
			float endTime = 0;
        
			while (endTime <= seconds)
			{
				endTime += CoreManager.realDeltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// 等待几秒(受全局Time.scale)
		/// </summary>
		/// <param name="seconds">秒数</param>
		/// <returns></returns>
		public static IEnumerator WaitForSeconds(float seconds)
		{
			float endTime = 0;
        
			while (endTime <= seconds)
			{
				endTime += CoreManager.deltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// 开始
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="c"></param>
		/// <returns></returns>
		public bool Start(MonoBehaviour obj, IEnumerator c)
		{
			// A second Start is refused while a routine is running. Clear resets the handle when
			// the wrapped routine ends.
			if (m_pCoroutine != null)
			{
				return false;
			}

			m_pObj = obj;
			m_pCoroutine = m_pObj.StartCoroutine(Handler(c));
			m_pInProccess = (m_pCoroutine != null);
			return (m_pCoroutine != null);
		}

		/// <summary>
		/// 取消
		/// </summary>
		public void Cancel()
		{
			// Takes effect the next time Handler resumes, before the inner enumerator is stepped
			// again.
			m_pCanceled = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// 结果
		/// </summary>
		public CoroutineResult result
		{
			get
			{
				// Null until the routine ends. After that it holds Completed, Canceled, or the
				// CoroutineResult the inner routine yielded.
				return m_pResult;
			}
		}

		/// <summary>
		/// 是否处理中
		/// </summary>
		public bool isInProccess
		{
			get
			{
				return m_pInProccess;
			}
		}

		#endregion

		#region Fields

		bool m_pCanceled;
		CoroutineResult m_pResult;
		UnityEngine.Coroutine m_pCoroutine;
		MonoBehaviour m_pObj;
		bool m_pInProccess;

		#endregion


		#region Private

		/// <summary>
		/// 清理
		/// </summary>
		void Clear()
		{
			m_pInProccess = false;
			m_pCoroutine = null;
		}

		/// <summary>
		/// 处理者
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		IEnumerator Handler(IEnumerator c)
		{
			// Waits one frame first, so the inner enumerator's first step never runs inside the
			// Start call.
			yield return null;
			while (true)
			{
				if( m_pCanceled )
				{
					Clear();
					m_pResult = CoroutineResult.canceled;
					yield break;
				}

				if (c.MoveNext() == false)
				{
					Clear();
					m_pResult = new CoroutineResult(CoroutineResult.Type.Completed, Value.invalid);
					yield break;
				}

				System.Object yielded = c.Current;
				// The type must match exactly, so an object of a class derived from
				// CoroutineResult is forwarded to Unity like any other value.
				if (yielded != null && yielded.GetType() == typeof(CoroutineResult))
				{
					Clear();
					m_pResult = (CoroutineResult)yielded;
					yield break;
				}

				// Other yields, such as null or a WaitForSeconds, pass through so that Unity still
				// applies their delay.
				yield return c.Current;
			}
		}

		#endregion
    }
}
