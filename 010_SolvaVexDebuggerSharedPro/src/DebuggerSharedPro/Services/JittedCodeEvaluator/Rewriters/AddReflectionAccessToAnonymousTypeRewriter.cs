/*
 * Rewrites C# syntax so that reading a member of an anonymous-typed value goes through reflection
 * instead of direct access, giving a form like ((T)x.GetType().GetProperty("Name").GetValue(x,
 * null)). VisitMemberAccessExpression uses the semantic model to decide whether the receiver is
 * anonymous and what type the member has. It then picks the cast type through GetTypeSyntax,
 * GetGenericTypeName or GetAnonymousTypeName, and the last two call each other for nested type
 * arguments. VisitAnonymousObjectMemberDeclarator keeps inferred member names in anonymous object
 * creations from being lost once their expressions are rewritten.
 */
using SolvaVex.Infrastructure.Roslyn;
using ReflectionMagic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;
using SolvaVex.Infrastructure.ExtensionMethods;
using System.Reflection;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters
{
    public class AddReflectionAccessToAnonymousTypeRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Lookups use nodes from the tree before rewriting, so this model must belong to the tree
        /// handed to Visit.
        /// </summary>
        private readonly SemanticModel _semanticModel;

        /// <summary>
        /// Structured trivia such as documentation comments is not visited, so member accesses
        /// inside it stay unchanged.
        /// </summary>
        public AddReflectionAccessToAnonymousTypeRewriter(SemanticModel semanticModel) : base(visitIntoStructuredTrivia: false)
        {
            _semanticModel = semanticModel;
        }

        /// <summary>
        /// Builds a generic name with the identifier object and one type argument per property of
        /// the anonymous type's original definition, in the order those properties are enumerated.
        /// </summary>
        public static GenericNameSyntax GetAnonymousTypeName(INamedTypeSymbol genericType)
        {
            var typeToReturn = new SeparatedSyntaxList<TypeSyntax>();

            ((IEnumerable<dynamic>)genericType.OriginalDefinition.AsDynamic().Properties.RealObject).ForEach( i =>
            {
                // Each property's Type is read by reflection, and the same is done for
                // TypeArguments and FullName below.
                var type = i.GetType().GetProperty("Type").GetValue(i);
                var namedTypeSymbol = type as INamedTypeSymbol;
                // Nested anonymous types recurse. For example, a property of anonymous type adds a
                // nested object<...> argument, while a property of a type without type arguments
                // adds global:: followed by its FullName.
                if (namedTypeSymbol != null && namedTypeSymbol.IsAnonymousType)
                {
                    typeToReturn = typeToReturn.Add(GetAnonymousTypeName(namedTypeSymbol));
                }
                else if (((IEnumerable<ITypeSymbol>)type.GetType().GetProperty("TypeArguments")?.GetValue(type))?.Any() == true)
                {
                    typeToReturn = typeToReturn.Add(GetGenericTypeName(namedTypeSymbol));

                }
                else
                {
                    var fullName = "global::" + (string)type.GetType().GetProperty("FullName").GetValue(type);
                    typeToReturn = typeToReturn.Add(SyntaxFactory.ParseTypeName(fullName));
                }
            });

           
            return SyntaxFactory.GenericName(SyntaxFactory.Identifier("object"), SyntaxFactory.TypeArgumentList(typeToReturn));
        }
        /// <summary>
        /// Collects the type arguments of a constructed generic type and attaches them to the name
        /// that the extension returns when called with false.
        /// </summary>
        public static GenericNameSyntax GetGenericTypeName(INamedTypeSymbol genericType)
        {
            var typeToReturn = new SeparatedSyntaxList<TypeSyntax>();

            foreach (var t in genericType.TypeArguments)
            {
                // Arguments that are not named types, or that have no type arguments of their own,
                // are resolved by GetTypeSyntax. Only nested generic or anonymous arguments
                // recurse.
                if (!(t is INamedTypeSymbol namedTypeSymbol) || namedTypeSymbol.TypeArguments.Length <= 0)
                {
                    typeToReturn = typeToReturn.Add(GetTypeSyntax(t));
                }
                else
                {
                    typeToReturn = typeToReturn.Add(namedTypeSymbol.IsAnonymousType
                                                                        ? GetAnonymousTypeName(namedTypeSymbol) 
                                                                        : GetGenericTypeName(namedTypeSymbol));
                }
            }

            return SyntaxFactory.GenericName(SyntaxFactory.Identifier(genericType.GetFullyQualifiedNameWithGlobalPrefix(false)), 
                                             SyntaxFactory.TypeArgumentList(typeToReturn));
        }

        public override SyntaxNode VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // The base visit runs first so inner member accesses are already rewritten. The symbol
            // lookups below still use the original node, because the rewritten node is not part of
            // the semantic model's tree.
            var memberAccessExpression = (MemberAccessExpressionSyntax)base.VisitMemberAccessExpression(node);
            if (memberAccessExpression.Expression == null || memberAccessExpression.Name == null)
            {
                return memberAccessExpression;
            }

            var expressionSymbol = _semanticModel.GetSymbolInfo(node.Expression).Symbol;

            var parameterSymbol = expressionSymbol as IParameterSymbol;

            // A parameter of anonymous type goes straight on. Any other symbol is checked through
            // its Type property, found by reflection, for example on locals, fields or properties.
            if (expressionSymbol == null ||
                parameterSymbol == null ||
                !parameterSymbol.Type.IsAnonymousType)
            {
                var genericType = expressionSymbol?.GetType().GetProperty("Type")?.GetValue(expressionSymbol) as INamedTypeSymbol;
                if (genericType == null || !genericType.IsAnonymousType)
                {
                    return memberAccessExpression;
                }
            }


            // The name must resolve to a property or field whose type is known. Otherwise the
            // access is left as it is.
            var nameSymbol = _semanticModel.GetSymbolInfo(node.Name).Symbol;
            if (nameSymbol == null)
            {
                return memberAccessExpression;
            }

            var memberType = (nameSymbol as IPropertySymbol)?.Type ?? (nameSymbol as IFieldSymbol)?.Type;
            if (memberType == null)
            {
                return memberAccessExpression;
            }

            TypeSyntax typeSyntax;
            // Generic member types get a full generic name, and non-generic anonymous ones are
            // cast to object. All other types go through GetTypeSyntax.
            if (memberType is INamedTypeSymbol n && (n.IsGenericType || n.IsAnonymousType))
            {
                typeSyntax = n.IsGenericType
                    ? (TypeSyntax)GetGenericTypeName(n)
                    : SyntaxFactory.ParseTypeName("object");
            }
            else
            {    
                typeSyntax = GetTypeSyntax(memberType);
            }
            
	        // The text of the rewritten receiver appears twice in the result, once to call GetType
	        // and once as the GetValue target, so the receiver expression is evaluated twice.
	        return SyntaxFactory.ParenthesizedExpression(
	                    SyntaxFactory.CastExpression(typeSyntax, 
		                    SyntaxFactory.InvocationExpression(
			                    SyntaxFactory.MemberAccessExpression(
				                    SyntaxKind.SimpleMemberAccessExpression, 
				                    SyntaxFactory.InvocationExpression(
					                    SyntaxFactory.MemberAccessExpression(
						                    SyntaxKind.SimpleMemberAccessExpression, 
						                    SyntaxFactory.InvocationExpression(
							                    SyntaxFactory.MemberAccessExpression(
								                    SyntaxKind.SimpleMemberAccessExpression, 
								                    SyntaxFactory.IdentifierName(memberAccessExpression.Expression.ToString()), 
								                    SyntaxFactory.IdentifierName("GetType")))
						                    , 
						                    SyntaxFactory.IdentifierName("GetProperty")))
					                    .WithArgumentList(
						                    SyntaxFactory.ArgumentList(
							                    SyntaxFactory.SingletonSeparatedList(
								                    SyntaxFactory.Argument(
									                    SyntaxFactory.LiteralExpression(
										                    SyntaxKind.StringLiteralExpression,
										                    SyntaxFactory.Literal(node.Name.ToString().StartsWith("@") 
                                                                                    ? node.Name.ToString().Substring(1) 
                                                                                    : node.Name.ToString())))))), 
					                    SyntaxFactory.IdentifierName("GetValue")))
                                .WithArgumentList(
                                    SyntaxFactory.ArgumentList(
                                        SyntaxFactory.SeparatedList<ArgumentSyntax>(
                                            new SyntaxNodeOrToken[]{
                                                SyntaxFactory.Argument(
                                                    SyntaxFactory.IdentifierName(memberAccessExpression.Expression.ToString())),
                                                SyntaxFactory.Token(SyntaxKind.CommaToken),
                                                SyntaxFactory.Argument(
                                                    SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression))})))));
        }

        /// <summary>
        /// Maps a type symbol to syntax, qualifying names with global:: so they resolve in any
        /// scope.
        /// </summary>
        public static TypeSyntax GetTypeSyntax(ITypeSymbol type)
        {
            if (type is IArrayTypeSymbol arrayType)
            {
                var arrayRankSpecifierSyntaxs = new SyntaxList<ArrayRankSpecifierSyntax>();
                // One rank specifier is added for each count in Rank, placed after the qualified
                // element type.
                for (var i = 0; i < arrayType.Rank; i++)
                {
                    arrayRankSpecifierSyntaxs = arrayRankSpecifierSyntaxs.Add(SyntaxFactory.ArrayRankSpecifier());
                }

                return SyntaxFactory.ArrayType(SyntaxFactory.ParseTypeName(arrayType.ElementType.GetFullyQualifiedNameWithGlobalPrefix(true)),arrayRankSpecifierSyntaxs);
            }

            // Type parameters stay as their bare names, since they only make sense inside the
            // enclosing generic scope.
            if (type is ITypeParameterSymbol)
            {
                return SyntaxFactory.IdentifierName(type.Name);
            }

            // Value tuples are detected by metadata name and written through the extension that
            // produces their underlying type's qualified name.
            if (type is INamedTypeSymbol namedType && namedType.GetFullyQualifiedMetadataName().StartsWith("System.ValueTuple"))
            {
                return SyntaxFactory.ParseTypeName(namedType.GetValueTupleUnderlyingTypeFullyQualifiedNameWithGlobalPrefix());
            }
            
            return SyntaxFactory.ParseTypeName(type.GetFullyQualifiedNameWithGlobalPrefix(true));
        }

        public override SyntaxNode VisitAnonymousObjectMemberDeclarator(AnonymousObjectMemberDeclaratorSyntax node)
        {
            // Only unnamed members initialised by a member access are handled here. Explicitly
            // named members and other expressions use the normal visit.
            if (node.NameEquals != null || !(node.Expression is MemberAccessExpressionSyntax memberAccessExpression))
            {
                return base.VisitAnonymousObjectMemberDeclarator(node);
            }

            // C# infers an anonymous member's name from a member access. The reflection call that
            // replaces it gives no such name, so the original identifier is written out as an
            // explicit name.
            var nameEqualsSyntax = SyntaxFactory.NameEquals(memberAccessExpression.Name.Identifier.ValueText);
            var visitedMemberAccessExpressionSyntax = VisitMemberAccessExpression(memberAccessExpression);
            var anonymousObjectMemberDeclaratorSyntax = node.Update(nameEqualsSyntax, (ExpressionSyntax)visitedMemberAccessExpressionSyntax);
            return anonymousObjectMemberDeclaratorSyntax;

        }
    }
}
