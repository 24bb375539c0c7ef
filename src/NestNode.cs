using System;
using System.Collections;
using System.Collections.Generic;

namespace ModelFramework
{
	/// <summary>
	/// Class <c>NestNode<c> defines a hierarchy of nests and alternatives for nest-structure (GEV)
	/// logit models.
	/// </summary>
	public class NestNode
	{
		/// <summary>
		/// <c>Id</c> member of a NestNode identifies each node with its own unique number. These are numbered
		/// in depth-first order, with alternatives (leaf nodes in the tree) first, and lower-level nests
		/// before their dominant nest. The root nest has the highest Id value. An Id is simply an index into
		/// an array.
		/// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The real-number, non-negative <see cref="NestCoefficient"/>of a nest indicates the degree of
        /// independence from other nests in the two-level GEV logit model
        /// </summary>
        public double NestCoefficient { get; set; }
        /// <summary>
        /// An integer array containing the (zero-based index) node Ids of alternatives.
        /// </summary>
	    public int[] AlternativeIds { get; set; }
        /// <summary>
        /// An integer array containing the (zero-based index) node Ids of child nests of this nest.
        /// </summary>
        public int[] NodeIds { get; set; }
        /// <summary>
        /// The actual <see cref="Alternatives"/> of this nest, after stictures are constructed from
        /// <b>AlternativeIds</b>
        /// </summary>
        public IAlternative[] Alternatives { get; set; }
        /// <summary>
        /// The actual child nests of this nest, after structures are constructed from <b>NodeIds</b>
        /// </summary>
        public NestNode[] Nests { get; set; }

        public NestNode() { }

		/// <summary>
		/// Constructs a NestNode tree of nests and alternatives from serialized JSON input described in
		/// the Cube Voyager project configuration files for each scenario.
		/// </summary>
        /// <param name="nodeId">Zero-based index of the node (tree position of this nest))</param>
        /// <param name="nestCoefficient">Coefficient indicating the degree of independece from other nests.
        /// </param>
        /// <param name="alternativeIds">List of zero-based nest indices of alternatives that are children
        /// of this nest</param>
		/// <param name="nodeIds">List of zero-based nest indices of nests that are children
        /// of this nest</param>
		/// <remarks>
		/// Because we don't actually have a tree data structure, the nested parentheses like
		///  	"((3.0 (1,2)), 4,5)" 
		/// have been converted to simple depth-first sequence like this
		/// 	[0,0],[1,0],[2,2],[1,1],[5,0],[6,0],[4,2],[3,1]
		/// withe the first number designating the nest "coefficient" and the second number
		/// designating the node type - 0 for alternative and 1 for nest
		/// </remarks>
		public NestNode(int nodeId, double nestCoefficient, IList alternativeIds, IList nodeIds)
		{
			// The Id is the node's index in the depth-first array that SetChildNests indexes into.
			Id = nodeId;
			NestCoefficient = nestCoefficient;
            // Both lists must be non-null even when they are empty, because Count is read without
            // a check.
            var length = alternativeIds.Count;
            // don't create structures for empty lists - we'll assume not zero length means non-null
            if (length > 0)
            {
                AlternativeIds = new int[length];
                for (int i = 0; i < length; i++)
                {
                    // JSON numbers come in as long or double, so Convert.ToInt32 is used instead
                    // of a cast.
                    AlternativeIds[i] = Convert.ToInt32(alternativeIds[i]);
                }
                Alternatives = new IAlternative[AlternativeIds.Length];
            }
            length = nodeIds.Count;
            // don't create structures for empty lists - we'll assume not zero length means non-null
            if (length > 0)
            {
                NodeIds = new int[length];
                for (int i = 0; i < length; i++)
                {
                    NodeIds[i] = Convert.ToInt32(nodeIds[i]);
                }
                Nests = new NestNode[NodeIds.Length];
            }
		}
		/// <summary>
		/// Sets the Choice Alternatives of the given nest from this node's alternative Ids.
		/// </summary>
		/// <remarks>
		/// This should be called by the top node of the NestNode tree
		/// </remarks>
		public void SetAlternatives(NestAlternative nest, IAlternative[] alternatives)
		{
			if (null == AlternativeIds) return;
			nest.Alternatives = new IAlternative[AlternativeIds.Length];
			for (int i = 0; i < AlternativeIds.Length; i++)
			{
				// Ids are positions in the alternatives array, so an Id of 3 takes
				// alternatives[3].
				nest.Alternatives[i] = alternatives[AlternativeIds[i]];
			}
		}
		/// <summary>
		/// Sets the Child Nests of the given nest from this node's child node Ids.
		/// </summary>
		/// <param name="nest">incomming nest to orgnize</param>
		/// <param name="nestsInOrder">the group of nests to check</param>
		/// <remarks>
		/// This should be called by the top node of the NestNode tree
		/// </remarks>
		public void SetChildNests(NestAlternative nest, NestAlternative[] nestsInOrder)
		{
			if (null == NodeIds) return;
			nest.NestAlternatives = new NestAlternative[NodeIds.Length];
			for (int i=0; i < NodeIds.Length; i++)
			{
				// Child Ids are positions in nestsInOrder, which must be laid out in the same
				// depth-first order used to number the nodes.
				nest.NestAlternatives[i] = nestsInOrder[NodeIds[i]];
			}
		}
	}
}
