/*
 * Builds and renders a binary tree for a boolean search expression. ParseTokens splits a token
 * list from the right, so operators group to the left and a parenthesised group at the right end
 * becomes one subtree. A malformed sequence throws IllegalTokenStringException. Leaves hold one
 * search term and inner nodes hold And or Or. ToString gives a readable form, and ToSqlString
 * gives a where-clause fragment of LIKE tests against the columns in a field map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TelveVo.ModelDb
{
    internal class SearchTreeNode
    {
        bool visited;
        /// <summary>
        /// Leaf nodes keep Leaf, the enum's zero value, because the leaf constructor never sets
        /// this field.
        /// </summary>
        NodeOperation operation;
        string searchTerm;
        SearchTreeNode leftChild;
        SearchTreeNode rightChild;


        public bool Visited
        {
            get { return visited; }
            set { visited = value; }
        }// Visited

        
        public NodeOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }// Operation


        public string SearchTerm
        {
            get { return searchTerm; }
            set { searchTerm = value; }
        }//SearchTerm


        public SearchTreeNode LeftChild
        {
            get { return leftChild; }
            set { leftChild = value; }
        }// LeftChild

        public SearchTreeNode RightChild
        {
            get { return rightChild; }
            set { rightChild = value; }
        }// RightChild

        // An empty search tree node
        private SearchTreeNode()
        {
            visited = false;
        }// ctor


        // Create a search tree leaf
        public SearchTreeNode(string searchTerm) : this()
        {
            this.searchTerm = searchTerm;
            this.rightChild = null;
            this.leftChild = null;
        }// ctor


        // Create a search tree node
        public SearchTreeNode(NodeOperation operation, SearchTreeNode leftChild, SearchTreeNode rightChild) : this()
        {
            this.operation = operation;
            this.leftChild = leftChild;
            this.rightChild = rightChild;
        }// ctor


        /// <summary>
        /// Parses the whole list: an empty list yields null and a single token yields a leaf.
        /// </summary>
        public static SearchTreeNode ParseTokens(ref List<string> tokens)
        {
            return ParseTokens(ref tokens, 0, tokens.Count-1);
        }// ParseTokens(ref List<string>)


        /// <summary>
        /// Parses tokens firstIndex..lastIndex inclusive. The last operand becomes the right child,
        /// the operator before it becomes the node, and everything before the operator becomes the
        /// left child. Example: [%a%, and, %b%, or, %c%] over 0..4 takes %c% as the right child and
        /// or at index 3, then parses 0..2 as the left child, giving ((a And b) Or c).
        /// </summary>
        private static SearchTreeNode ParseTokens(ref List<string> tokens, int firstIndex, int lastIndex)
        {
            if (lastIndex - firstIndex < 0)
            {
                return null;
            }

            if (lastIndex - firstIndex == 0)
            {
                string searchTerm = tokens[firstIndex];
                return new SearchTreeNode(searchTerm);
            }

            // Two tokens can never form a term, operator, term sequence.
            if (lastIndex - firstIndex == 1)
            {
                throw new IllegalTokenStringException("Failed");
            }
            
            string rightToken = tokens[lastIndex];

            int rightIndex = lastIndex - 1;
            int rightFirstIndex = lastIndex;
            int rightLastIndex = lastIndex;

            // Tokens carry % wildcards from the tokenizer, so the % is stripped before comparing.
            // When the range ends in ')', the right operand is the group back to a '(' token.
            if(rightToken.Replace(Tokenizer.sqlWildcardChar.ToString(), "").Equals(")"))
            {
                rightLastIndex--;

                // Scans left to the nearest '(' token. If there is none, rightIndex ends at
                // firstIndex-1, and the check below throws.
                for (; rightIndex >= firstIndex; rightIndex--)
                {
                    if(tokens[rightIndex].Replace(Tokenizer.sqlWildcardChar.ToString(), "").Equals("("))
                    {
                        // We have found the opening parenthesis
                        break;
                    }
                }// for rightIndex..

                rightFirstIndex = rightIndex+1;

                // We can't have parenthesis enclosing all of the tree
                if (rightIndex == firstIndex)
                {
                    // Example: ( %b% or %c% ) spanning the whole range is parsed as its three
                    // inner tokens.
                    return ParseTokens(ref tokens, rightFirstIndex, rightLastIndex);
                }

                // Moves from '(' to the operator before the group; in [%a%, and, (, %b%, or, %c%,
                // )] this lands on 'and' at index 1.
                rightIndex--;

                // The scope started outside of the token range
                if (rightIndex < firstIndex)
                {
                    throw new IllegalTokenStringException("Failed");
                }
                
            }// rightToken == ")"
                
            string nextToken = tokens[rightIndex];
    
            NodeOperation operation;
            if(nextToken.Replace(Tokenizer.sqlWildcardChar.ToString(), "").Equals("and"))
            {
                operation = NodeOperation.And;
            }
            else if(nextToken.Replace(Tokenizer.sqlWildcardChar.ToString(), "").Equals("or"))
            {
                operation = NodeOperation.Or;
            }
            else
            {
                throw new IllegalTokenStringException("Failed");
            }

            SearchTreeNode rightChild = ParseTokens(ref tokens, rightFirstIndex, rightLastIndex);

            // The left range stops just before the operator, so it may itself be a chain or a
            // group.
            SearchTreeNode leftChild = ParseTokens(ref tokens, firstIndex, rightIndex - 1);

            return new SearchTreeNode(operation, leftChild, rightChild);

        }// ParseTokens(ref List<string>, int firstIndex, int lastIndex)
        


        public override string ToString()
        {
            if (leftChild == null && rightChild == null)
            {
                return "\"" + searchTerm + "\"";
            }

            return "(" + leftChild.ToString() + " " + operation + " " 
                       + rightChild.ToString() + ")";

        }// ToString


        /// <summary>
        /// Inner nodes join their children's fragments with the enum name, And or Or. Each fields
        /// list holds column names from index 1 on, and index 0 is skipped.
        /// </summary>
        public string ToSqlString(ref Dictionary<string, List<string> > fields)
        {
            if (leftChild == null && rightChild == null)
            {
                StringBuilder nestedSearch = new StringBuilder("");
                // For %name=foo%, the split gives '%name' and 'foo%'. The key drops % and is
                // lowercased, while the value keeps its wildcards. Single quotes in the value are
                // doubled so it stays one SQL literal.
                if(searchTerm.Contains("="))
                {
                    string[] split = searchTerm.Split(new char[] {'='});
                    string field = split[0].ToLower(CultureInfo.InvariantCulture).Replace("%", "");
                    string value = split[1];
                    if (fields.ContainsKey(field))
                    {
                        // A field of several columns matches when any of them is like the value.
                        nestedSearch.Append("(");
                        for (int i = 1; i < fields[field].Count; i++)
                        {
                            string column = fields[field][i];
                            if (i > 1)
                            {
                                nestedSearch.Append(" or ");
                            }
                            nestedSearch.Append(column + " like '" + value.Replace("'", "''") + "' ");
                        }
                        nestedSearch.Append(")");
                    }
                    else
                    {
                        // An unknown field yields 0=0, which is always true, so the term does not
                        // narrow the result.
                        nestedSearch.Append("0=0" );
                    }
                    
                }
                else
                {
                    // A term without '=' is tested against every column of every field, joined
                    // with or. For example, two one-column fields give (c1 like '%foo%' or c2 like
                    // '%foo%' ).
                    nestedSearch.Append("(");
                    bool firstAttrib = true;
                    foreach (List<string> fic in fields.Values)
                    {
                        for (int i = 1; i < fic.Count; i++)
                        {
                            string column = fic[i];
                            if (firstAttrib)
                            {
                                firstAttrib = false;
                            }
                            else
                            {
                                nestedSearch.Append(" or ");
                            }

                            nestedSearch.Append(column + " like '" + searchTerm.Replace("'", "''") + "' ");
                        }
                    }
                    nestedSearch.Append(")");
                }

                return nestedSearch.ToString();
            }

            return "(" + leftChild.ToSqlString(ref fields) + " " + operation + " "
                       + rightChild.ToSqlString(ref fields) + ")";


        }// ToSqlString



        
        [ComVisible(false)]
        internal enum NodeOperation
        {
            Leaf,
            And,
            Or,
        }


        [ComVisible(false)]
        internal class IllegalTokenStringException : Exception
        {
            public IllegalTokenStringException(string str)
                : base(str)
            {
            }
        }// IllegalTokenStringException

    }// class SearchTreeNode
}// namespace
