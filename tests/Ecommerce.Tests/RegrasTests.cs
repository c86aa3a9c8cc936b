/*
 * Unit tests of the promotion formula evaluator, the token encryption and the string Remove
 * extension, run without the web application. Every formula case is checked against one shared
 * three-line cart, with a cart value of 100 and 40 points. A formula counts as met when
 * ValidarPromocao returns a rule and as not met when it returns null.
 */
using System;
using System.Collections.Generic;
using Ecommerce.Models;
using PelvofenUtil;
using Xunit;

namespace Ecommerce.Tests
{
    /// <summary>Rules the store-A jobs rest on: promotion formulas, tokens, character removal.</summary>
    public class RegrasTests
    {
        private static readonly List<PromocaoModel.Produtos> Carrinho = new List<PromocaoModel.Produtos>
        {
            new PromocaoModel.Produtos { cdProduto = "A", qtProduto = 2, cdLinhaProduto = 1 },
            new PromocaoModel.Produtos { cdProduto = "B", qtProduto = 5, cdLinhaProduto = 1 },
            new PromocaoModel.Produtos { cdProduto = "C", qtProduto = 1, cdLinhaProduto = 2 }
        };

        /// <summary>
        /// The CPT and FVL bounds are inclusive: CPT(40) passes at 40 points and CPT(41) fails, and
        /// FVL(100;200) passes because 100 is its lower bound. POB(2xA;2xC) fails because the cart
        /// has only one C. The last case is expected true, which holds when the two POB terms
        /// joined by AND form one side of the OR and POB(1xC) the other.
        /// </summary>
        [Theory]
        [InlineData("POB(2xA;1xC)", true)]
        [InlineData("POB(2xA;2xC)", false)]
        [InlineData("POP(9xA;1xC)", true)]
        [InlineData("POB(2xA) AND CVL(100)", true)]
        [InlineData("POB(3xA) AND CVL(100)", false)]
        [InlineData("POB(3xA) OR CPT(40)", true)]
        [InlineData("POB(3xA) OR CPT(41)", false)]
        [InlineData("(POB(3xA) OR POB(1xB)) AND (CVL(500) OR FPT(10;50))", true)]
        [InlineData("(POB(3xA) OR POB(9xB)) AND CVL(10)", false)]
        [InlineData("FVL(100;200)", true)]
        [InlineData("FVL(50;100)", false)]
        [InlineData("FVL(0;0)", true)]
        [InlineData("FPT(40;0)", true)]
        [InlineData("LIN(6x1)", true)]
        [InlineData("LIN(7x1)", true)]
        [InlineData("LIN(8x1)", false)]
        [InlineData("POB(1xA) AND POB(1xC) AND CPT(99)", false)]
        [InlineData("POB(9xA) AND POB(1xB) OR POB(1xC)", true)]
        public void FormulaCombinesItsRulesWithAndOrAndThresholds(string formula, bool atendida)
        {
            // Cart value 100, points 40.
            var regra = new PromocaoModel().ValidarPromocao(formula, Carrinho, 100m, 40m);
            Assert.Equal(atendida, regra != null);
        }

        [Fact]
        public void MetRulesCarryTheProductsTheyCounted()
        {
            var e = new PromocaoModel().ValidarPromocao("POB(2xA) AND LIN(3x1)", Carrinho, 100m, 40m);
            Assert.Equal(new[] { "A", "A", "B" }, e.listaItens.ConvertAll(i => i.cdProduto));
            Assert.Equal(new[] { 2, 2, 3 }, e.listaItens.ConvertAll(i => i.qtProduto));
            // With OR, only the first alternative that is met contributes products: POB(1xB) holds
            // too, yet the expected list has A alone.
            var ou = new PromocaoModel().ValidarPromocao("POB(1xA) OR POB(1xB)", Carrinho, 100m, 40m);
            Assert.Equal(new[] { "A" }, ou.listaItens.ConvertAll(i => i.cdProduto));
        }

        [Fact]
        public void TokensRoundTripAreUrlSafeAndRefuseTampering()
        {
            var crypto = new Crypto();
            string texto = "a1b2c3d4-0002-4000-8000-000000000002#senha+/=";
            string token = crypto.Encrypt(texto);
            Assert.Equal(texto, crypto.Decrypt(token));
            Assert.DoesNotContain("/", token);
            Assert.DoesNotContain("+", token);
            // Encrypting the same text twice must give different tokens. A token cut to ten
            // characters must make Decrypt throw rather than return text.
            Assert.NotEqual(token, crypto.Encrypt(texto));
            Assert.ThrowsAny<Exception>(() => crypto.Decrypt(token.Substring(0, 10)));
        }

        [Fact]
        public void RemoveTakesOutEveryGivenCharacter()
        {
            // Every occurrence of each character in the argument is dropped, and an empty set of
            // characters leaves the string as it was.
            Assert.Equal("1234567", "1.234.56-7".Remove(".-"));
            Assert.Equal("A0 AND A1", "(A0 AND A1)".Remove("()"));
            Assert.Equal("abc", "abc".Remove(""));
        }
    }
}
