// Stand-in for the maker's EasyLayout (not served here), written from its callers: a view's layout is stated
// as a chain of comparisons between frames (view.Frame.Left == other.Frame.Left + 8 && ...), and each
// comparison becomes an active NSLayoutConstraint kept by the view. Nothing here solves the layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CoreGraphics;
using Foundation;
using UIKit;

namespace EasyLayout
{
	public static class Layout
	{
		public static nfloat GetCenterX (this CGRect rect) => rect.GetMidX ();

		public static nfloat GetCenterY (this CGRect rect) => rect.GetMidY ();

		public static NSLayoutConstraint[] ConstrainLayout (this UIView view, Expression<Func<bool>> constraints)
		{
			var list = new List<NSLayoutConstraint> ();
			Add (constraints.Body, list);
			foreach (var c in list) {
				if (c.FirstItem is UIView v && v != view)
					v.TranslatesAutoresizingMaskIntoConstraints = false;
				c.Active = true;
			}
			view.AddConstraints (list.ToArray ());
			return list.ToArray ();
		}

		static void Add (Expression e, List<NSLayoutConstraint> list)
		{
			if (e.NodeType == ExpressionType.AndAlso) {
				var b = (BinaryExpression) e;
				Add (b.Left, list);
				Add (b.Right, list);
				return;
			}
			var cmp = e as BinaryExpression ?? throw new NotSupportedException ("Not a comparison: " + e);
			var relation = cmp.NodeType switch {
				ExpressionType.Equal => NSLayoutRelation.Equal,
				ExpressionType.LessThanOrEqual => NSLayoutRelation.LessThanOrEqual,
				ExpressionType.GreaterThanOrEqual => NSLayoutRelation.GreaterThanOrEqual,
				_ => throw new NotSupportedException ("Not a comparison: " + e),
			};
			var (view1, attr1) = Item (Strip (cmp.Left)) ?? throw new NotSupportedException ("No frame on the left: " + e);
			var (view2, attr2, multiplier, constant) = Side (Strip (cmp.Right));
			list.Add (NSLayoutConstraint.Create (view1, attr1, relation, view2, attr2, multiplier, constant));
		}

		static Expression Strip (Expression e) => e is UnaryExpression u && u.NodeType == ExpressionType.Convert ? Strip (u.Operand) : e;

		/// <summary>A frame's side or size: view.Frame.Left, view.Frame.GetCenterX (), ...</summary>
		static (UIView, NSLayoutAttribute)? Item (Expression e)
		{
			string name;
			Expression frame;
			if (e is MemberExpression m && m.Member.Name != "Frame") {
				name = m.Member.Name;
				frame = m.Expression;
			}
			else if (e is MethodCallExpression c && c.Method.DeclaringType == typeof (Layout)) {
				name = c.Method.Name;
				frame = c.Arguments[0];
			}
			else
				return null;
			if (!(Strip (frame) is MemberExpression f && f.Member.Name == "Frame" && f.Type == typeof (CGRect)))
				return null;
			var view = (UIView) Expression.Lambda (f.Expression).Compile ().DynamicInvoke ();
			var attr = name switch {
				"Left" or "X" => NSLayoutAttribute.Left,
				"Right" => NSLayoutAttribute.Right,
				"Top" or "Y" => NSLayoutAttribute.Top,
				"Bottom" => NSLayoutAttribute.Bottom,
				"Width" => NSLayoutAttribute.Width,
				"Height" => NSLayoutAttribute.Height,
				"GetCenterX" or "GetMidX" => NSLayoutAttribute.CenterX,
				"GetCenterY" or "GetMidY" => NSLayoutAttribute.CenterY,
				_ => throw new NotSupportedException ("Not a frame attribute: " + name),
			};
			return (view, attr);
		}

		/// <summary>The right side: a constant, or a frame attribute times a multiplier plus a constant.</summary>
		static (UIView, NSLayoutAttribute, nfloat, nfloat) Side (Expression e)
		{
			if (Item (e) is { } item)
				return (item.Item1, item.Item2, 1, 0);
			if (e is BinaryExpression b && (b.NodeType == ExpressionType.Add || b.NodeType == ExpressionType.Subtract || b.NodeType == ExpressionType.Multiply)) {
				var left = Side (Strip (b.Left));
				var right = Side (Strip (b.Right));
				if (left.Item1 != null && right.Item1 != null)
					throw new NotSupportedException ("Two frames on one side: " + e);
				var (view, attr, mul, con) = left.Item1 != null ? left : right;
				var k = left.Item1 != null ? right.Item4 : left.Item4;
				if (view == null)
					return (null, NSLayoutAttribute.NoAttribute, 1, b.NodeType == ExpressionType.Add ? left.Item4 + right.Item4 : b.NodeType == ExpressionType.Subtract ? left.Item4 - right.Item4 : left.Item4 * right.Item4);
				if (b.NodeType == ExpressionType.Multiply)
					return (view, attr, mul * k, con * k);
				var sign = b.NodeType == ExpressionType.Subtract && left.Item1 != null ? -1 : 1;
				if (b.NodeType == ExpressionType.Subtract && left.Item1 == null)
					return (view, attr, -mul, k - con);
				return (view, attr, mul, con + sign * k);
			}
			var value = Convert.ToDouble (Expression.Lambda (e).Compile ().DynamicInvoke ());
			return (null, NSLayoutAttribute.NoAttribute, 1, value);
		}
	}
}
