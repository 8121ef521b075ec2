/*
 * Holds an arithmetic puzzle: a start value, a target and a fixed number of slots, each filled by
 * an operand and the symbol before it. Each added pair re-evaluates the whole chain from the start
 * value, with multiply and divide bound before plus and minus. When the last slot is filled, it
 * fires EvtCalcDone, which reports whether the result equals the target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA.MathKnight
{
	public class Calc : MonoBehaviour
	{
		public const int INVALID_THRES = -10000;

		[Tooltip("initial value")]
		public int _iv = 0;

		[Tooltip("expected result")]
		public int _expect = 0;
		
		[Tooltip("how many operands max")]
		public int _maxOpCnt = 4;
		
		[Tooltip("current result")]
		public int _result = 0;
		
		/// <summary>
		/// _syms[i] is the operator placed between the value so far and _ops[i], so the two lists
		/// always grow together.
		/// </summary>
		public List<int> _ops = new List<int>();
		public List<ESymbol> _syms = new List<ESymbol>();

		List<int> _cacheOps = new List<int>();
		List<ESymbol> _cacheSyms = new List<ESymbol>();

		public int IV { get { return _iv; } }
		public int Expect {get { return _expect; } }
		public int Result {
			get { return _result; } 
		}
		public int MaxOpCnt { get { return _maxOpCnt; } }
		public int OpCnt { get { return _ops.Count; } }
		public bool Full { get { return OpCnt == MaxOpCnt; } }

		public List<int> Ops { get { return _ops; } }
		public List<ESymbol> Syms { get { return _syms; } }

		// Use this for initialization
		void Start () 
		{
		}
		
		/// <summary>
		/// Clears the chain and then evaluates it, so with opcnt 0 the done event fires at once
		/// with iv compared against expect.
		/// </summary>
		public void Reset(int iv, int expect, int opcnt)
		{
			_ops.Clear();
			_syms.Clear();

			_iv = iv;
			_expect = expect;
			_maxOpCnt = opcnt;

			_UpdateResultAndCheckFinish();
		}

		void _UpdateResultAndCheckFinish()
		{
			UpdateResult();

			// Reached from both Reset and AddOpAndSymbol, so the event fires once, when the count
			// first reaches the max.
			if(_ops.Count == _maxOpCnt)
			{
				GlobalEventSet.Instance.FireEvent(
					EvtCalcDone.Acquire(_result == _expect));
			}
		}

		public void ClearOpsAndSyms()
		{
			_ops.Clear();
			_syms.Clear();
		}

		// internals
		public void UpdateResult()
		{	
			// Evaluates using a window of at most three operands. For example, with iv 2 and pairs
			// (+,3), (*,4), the window [2,3,4] folds the higher-ranked 3*4 first, giving [2,12],
			// and then 2+12 = 14.
			int usedOpCnt = 0;
			
			_result = 0;
			_cacheOps.Clear();
			_cacheSyms.Clear();
			
			_cacheOps.Add(_iv);
			
			usedOpCnt = Mathf.Min(2, _ops.Count);
			for(int i = 0; i < usedOpCnt; i++)
			{
				_cacheOps.Add(_ops[i]);
				_cacheSyms.Add(_syms[i]);
			}
			
			while(_cacheOps.Count == 3)
			{
				// On equal rank, the left pair folds first, so 8-3-2 gives 3 and not 7.
				if (_SymLevelHigher( _cacheSyms[1], _cacheSyms[0]))
				{
					// merge 1 and 2, eval and set,
					var res = _Calc(_cacheOps[1], _cacheOps[2], _cacheSyms[1]);
					
					_cacheOps.RemoveRange(1,2);
					_cacheOps.Add(res);
					_cacheSyms.RemoveAt(1); // remove the compos' symbol
				}
				else
				{
					// merge 0 and 1, eval and set,
					var res = _Calc(_cacheOps[0], _cacheOps[1], _cacheSyms[0]);

					_cacheOps.RemoveRange(0,2);
					_cacheOps.Insert(0, res);

					_cacheSyms.RemoveAt(0); // remove the compos' symbol
				}			

				// Pulls the next operand into the window, which refills it to three entries and
				// keeps the loop running until every operand is used.
				if(usedOpCnt < _ops.Count)
				{
					usedOpCnt++;

					// add new one and symbol
					_cacheOps.Add(_ops[usedOpCnt - 1]);
					_cacheSyms.Add(_syms[usedOpCnt - 1]);
				}	
			}

			// caveat! transform cache to result
			if (_cacheOps.Count == 2)
			{
				// Two entries remain when at least one operand exists; with no operands, only iv
				// is left.
				_result = _Calc(_cacheOps[0], _cacheOps[1], _cacheSyms[0]);	
			}
			else
			{
				// OpCnt == 1
				_result = _cacheOps[0];
			}
		}

		int _Calc(int v1, int v2, ESymbol sym)
		{
			switch(sym)
			{
				case ESymbol.Plus: return v1 + v2;
				case ESymbol.Subtract: return v1 - v2;
				case ESymbol.Multiply: return v1 * v2;
				// This is integer division and truncates toward zero, so 7 / 2 gives 3.
				case ESymbol.Divide: return v1 / v2;
			}
			Dbg.LogErr("Calc._Calc: unexpected symbol: {0}", sym);
			return 0;
		}

		/// <summary>
		/// Returns true only when eSymbol1 is multiply or divide and eSymbol2 is plus or minus.
		/// </summary>
		bool _SymLevelHigher(ESymbol eSymbol1, ESymbol eSymbol2)
		{
			if( eSymbol2 == ESymbol.Plus || eSymbol2 == ESymbol.Subtract )
			{
				if( eSymbol1 == ESymbol.Multiply || eSymbol1 == ESymbol.Divide)
				{
					return true;
				}
			}
			return false;
		}

		public void AddOpAndSymbol(int v,ESymbol sym)
		{
			// Once full, further pairs are dropped and no event is fired.
			if(_ops.Count >= _maxOpCnt)
			{
				return;
			}
		
			_ops.Add(v);
			_syms.Add(sym);

			_UpdateResultAndCheckFinish();
		}

		public static char SymbolToChar(ESymbol sym)
		{
			switch (sym)
			{
				case ESymbol.Plus: return '+';
				case ESymbol.Subtract: return '-';
				case ESymbol.Multiply: return '*';
				case ESymbol.Divide: return '/';
			}
			return '?';
		}
	}
}
