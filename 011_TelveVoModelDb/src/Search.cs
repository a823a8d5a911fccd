using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;

using TelveVo.ModelDb.TypeLib;
using System.Data.Common;
using System.Globalization;

namespace TelveVo.ModelDb
{
	class Search
	{
		public static bool GetModelsSearchSql(string searchString, StringBuilder baseSql, ModelDb db)
		{
			// Tokens are split on whitespace, double quotes group phrases, and * is passed as a
			// special character to the tokenizer.
			return GetSearchSql(Tokenizer.GetTokens(searchString, " \t\n\r".ToCharArray(), "\"".ToCharArray(), "*".ToCharArray()), baseSql, db);
		}

		private static bool OnlyAndTokens(SearchTreeNode tokenTree)
		{
			if (tokenTree == null)
			{
				return true;
			}

			// A leaf or a node with only one child counts as AND-only; any OR node with both
			// children makes it false.
			if (tokenTree.LeftChild != null && tokenTree.RightChild != null &&
				(tokenTree.Operation == SearchTreeNode.NodeOperation.Or ||
				!OnlyAndTokens(tokenTree.LeftChild) || !OnlyAndTokens(tokenTree.RightChild)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends a SQL where condition to the sqlb parameter
		/// </summary>
		/// <param name="sqlb">Base SQL, SQL will be appended to this StringBuilder without clearing it first</param>
		private static bool GetSearchSql(List<string> tokens, StringBuilder sqlb, ModelDb db)
		{
			bool success;
			SearchTreeNode tokenTree = null;

			try
			{
				// ParseTokens takes the list by ref and may consume or change it.
				tokenTree = SearchTreeNode.ParseTokens(ref tokens);
				success = true;
			}
			catch (SearchTreeNode.IllegalTokenStringException)
			{
				success = false;
			}

			// An empty parse (null tree) still returns true but appends nothing to the SQL.
			if (success && tokenTree != null)
			{
				Dictionary<string, List<string>> shownFields = db.GetModelShownFields(true);
				string treeSql = tokenTree.ToSqlString(ref shownFields);

				if (treeSql.Length > 0)
				{
					// The condition is prefixed with "and", so baseSql must already contain a
					// WHERE clause.
					sqlb.Append(" and (" + treeSql + ")");
				}

				sqlb.Append(" ");
			}

			return success;
		}

		/// <summary>
		/// Doubles single quotes so the value can be used inside a SQL string literal
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			// Only single quotes are doubled; LIKE wildcards such as % and _ in user text keep
			// their pattern meaning.
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Gets where sql for the given token
		/// </summary>
		private static string GetTokenWhereSql(string token)
		{
			if (token.Equals("and") || token.Equals("or") || token.Equals("(") || token.Equals(")"))
			{
				// Don't compare with operator tokens
				return "";
			}
			else if (token.Contains("="))
			{
				// If search string contains =, assume this is a name or type field comparison
				string sql = "";
				// Split limit 2 keeps later = signs in the value: "name=a=b" gives "name" and
				// "a=b".
				string[] tokens = token.Split(new char[] { '=' }, 2);

				if (tokens[0].ToLower(CultureInfo.InvariantCulture).Equals("name"))
				{
					sql = "(m.name like '" + EscapeSqlLiteral(tokens[1]) + "') ";
				}
				else if (tokens[0].ToLower(CultureInfo.InvariantCulture).Equals("type"))
				{
					sql = "(m.type like '" + EscapeSqlLiteral(tokens[1]) + "') ";
				}

				// A field name other than name or type yields an empty condition.
				return sql;
			}
			else
			{
				// In general, compare with name field and type field
				return "(m.name like '" + EscapeSqlLiteral(token) + "' or mt.name like '" + EscapeSqlLiteral(token) + "') ";
			}
		}

		/// <summary>
		/// Gets join sql for the given token
		/// </summary>
		private static string GetTokenJoinSql(string token, int aliasIndex)
		{
			if (token.Equals("and") || token.Equals("or") || token.Equals("(") || token.Equals(")"))
			{
				// Don't compare with operator tokens
				return "";
			}
			else if (token.Contains("="))
			{
				// If search string contains =, assume this is an attribute field and name field comparison
				string[] tokens = token.Split(new char[] { '=' }, 2);

				// Aliases are numbered by aliasIndex so several joins can share one statement
				// without clashing.
				return "INNER JOIN model_attributevalue mav" + aliasIndex + " on mav" + aliasIndex + ".modelid = m.id \r\n" +
						"INNER JOIN AttributeValue av" + aliasIndex + " on av" + aliasIndex + ".id = mav" + aliasIndex + ".valueid \r\n" +
						"INNER JOIN Attribute a" + aliasIndex + " on a" + aliasIndex + ".id = av" + aliasIndex + ".attributeid " +
				"and a" + aliasIndex + ".name like '%" + EscapeSqlLiteral(tokens[0]) + "%' and av" + aliasIndex + ".name like '%" + EscapeSqlLiteral(tokens[1]) + "%' \r\n";
			}
			else
			{
				return "INNER JOIN model_attributevalue mav" + aliasIndex + " on mav" + aliasIndex + ".modelid = m.id \r\n" +
						"INNER JOIN AttributeValue av" + aliasIndex + " on av" + aliasIndex + ".id = mav" + aliasIndex + ".valueid " +
						"and av" + aliasIndex + ".name like '%" + EscapeSqlLiteral(token) + "%' \r\n";
			}
		}

		private static string GetTokenFullSql(string baseSql, string searchToken)
		{
			// The UNION returns models matching by attribute value or by name and type; UNION also
			// removes duplicate rows.
			return baseSql + GetTokenJoinSql(searchToken, 1) + " UNION " + baseSql + " WHERE " + GetTokenWhereSql(searchToken);
		}

		private static Dictionary<int, int> GetIdsFromTree(string baseSql, SearchTreeNode tokenTree, SqlCeConnection cn)
		{
			if (tokenTree == null)
			{
				// No tree, empty set
				return new Dictionary<int, int>();
			}
			else if (tokenTree.Operation == SearchTreeNode.NodeOperation.Leaf)
			{
				// Found a single token node, fetch from database
				Dictionary<int, int> retList = new Dictionary<int, int>();
				string sql = GetTokenFullSql(baseSql, tokenTree.SearchTerm);
				SqlCeCommand cmd = new SqlCeCommand(sql, cn);
				SqlCeDataReader rd = cmd.ExecuteReader();

				while (rd.Read())
				{
					// The query must return an int column named id; another type fails the cast.
					int id = (int)rd["id"];
					retList[id] = id;
				}

				rd.Close();

				return retList;

			}
			else if (tokenTree.Operation == SearchTreeNode.NodeOperation.And)
			{
				// Return the intersection of left and right branches
				Dictionary<int, int> retList = new Dictionary<int, int>();
				Dictionary<int, int> leftSet = GetIdsFromTree(baseSql, tokenTree.LeftChild, cn);
				Dictionary<int, int> rightSet = GetIdsFromTree(baseSql, tokenTree.RightChild, cn);

				foreach (int id in leftSet.Keys)
				{
					if (rightSet.ContainsKey(id))
					{
						retList.Add(id, id);
					}
				}

				return retList;
			}
			else if (tokenTree.Operation == SearchTreeNode.NodeOperation.Or)
			{
				// Return the union of left and right branches
				Dictionary<int, int> leftSet = GetIdsFromTree(baseSql, tokenTree.LeftChild, cn);
				Dictionary<int, int> rightSet = GetIdsFromTree(baseSql, tokenTree.RightChild, cn);

				foreach (int id in rightSet.Keys)
				{
					// The left set is reused as the union result to avoid copying.
					leftSet[id] = id;
				}

				return leftSet;
			}

			// Reached only for an operation value outside None, And and Or.
			throw new Exception("Failed");
		}
	}
}
