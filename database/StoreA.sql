-- Store A: the functions of SQL Server's stand-in (stubs/SqlServer/TSqlTranslator turns the
-- T-SQL calls into queries on these views) and the seed data. The tables are in
-- StoreA.schema.sql.

-- dbo.Lahora(): the current local time.
CREATE VIEW vwLahora AS SELECT datetime('now', 'localtime') AS hora;

-- fnBuscaCategoriasInferioresVitrine(@cdCategoria): the category and every active category
-- below it; Ordem is the depth under it.
CREATE VIEW vwCategoriasInferioresVitrine AS
WITH RECURSIVE arvore(cdCategoriaRaiz, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem) AS (
    SELECT cdCategoria, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, 0 FROM tb_Categoria
    UNION ALL
    SELECT a.cdCategoriaRaiz, c.cdCategoriaMae, c.cdCategoria, c.nmCategoria, c.idStatus, a.Ordem + 1
    FROM tb_Categoria c JOIN arvore a ON c.cdCategoriaMae = a.cdCategoria
    WHERE c.idStatus = 1
)
SELECT cdCategoriaRaiz, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem FROM arvore;

-- fnBuscaCategoriasSuperioresVitrine(@cdCategoria): the category and its ancestors up to the
-- root; Ordem is 0 for the category and grows towards the root.
CREATE VIEW vwCategoriasSuperioresVitrine AS
WITH RECURSIVE caminho(cdCategoriaBase, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem) AS (
    SELECT cdCategoria, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, 0 FROM tb_Categoria
    UNION ALL
    SELECT c.cdCategoriaBase, m.cdCategoriaMae, m.cdCategoria, m.nmCategoria, m.idStatus, c.Ordem + 1
    FROM tb_Categoria m JOIN caminho c ON m.cdCategoria = c.cdCategoriaMae
)
SELECT cdCategoriaBase, cdCategoriaMae, cdCategoria, nmCategoria, idStatus, Ordem FROM caminho;

-- spBuscaCategoriasProduto(@separador, @nivel, @status): the whole tree with its level (1 for
-- the roots), its path of names (joined by char(31), which the call replaces by @separador) and
-- its ordering path (nrOrdem and code of each level, zero-padded).
CREATE VIEW vwCategoriasProduto AS
WITH RECURSIVE arvore(cdCategoria, nrNivel, dsCaminho, nmCategoria, idStatus, cdCategoriaMae, NomeCategoriaSuperior, nrOrdem, dsCaminhoOrdem) AS (
    SELECT cdCategoria, 1, nmCategoria, nmCategoria, idStatus, cdCategoriaMae, NULL, nrOrdem,
           printf('%06d.%06d', nrOrdem, cdCategoria)
    FROM tb_Categoria WHERE cdCategoriaMae IS NULL
    UNION ALL
    SELECT c.cdCategoria, a.nrNivel + 1, a.dsCaminho || char(31) || c.nmCategoria, c.nmCategoria, c.idStatus,
           c.cdCategoriaMae, a.nmCategoria, c.nrOrdem,
           a.dsCaminhoOrdem || '/' || printf('%06d.%06d', c.nrOrdem, c.cdCategoria)
    FROM tb_Categoria c JOIN arvore a ON c.cdCategoriaMae = a.cdCategoria
)
SELECT cdCategoria, nrNivel, dsCaminho, nmCategoria, idStatus, cdCategoriaMae, NomeCategoriaSuperior, nrOrdem, dsCaminhoOrdem FROM arvore;

-- Seed data. Accounts (passwords stored as EncodePassword makes them with the machineKey of
-- src/Web.config): distribuidor@pelvofen.example / Distribuidor1 (distributor with a proposal,
-- referral name tiendamaria), cliente@pelvofen.example / Cliente123 (consumer), and
-- nuevo@pelvofen.example, registered and not yet activated; activacion@pelvofen.example /
-- Activar123 is a distributor who has not chosen an activation proposal yet.
INSERT INTO tb_Parametro (cdParametro, dsParametro, vlParametro) VALUES (3, 'Valor mínimo para frete grátis', '300000');
INSERT INTO tb_Regiao (cdRegiao, nmRegiao, vlFrete) VALUES (1, 'Gran Asunción', 20000), (2, 'Interior', 35000);
INSERT INTO tb_Departamento (cdDepartamento, cdRegiao, nmDepartamento) VALUES (1, 1, 'Central'), (2, 2, 'Alto Paraná');
INSERT INTO tb_Distrito (cdDistrito, cdDepartamento, nmDistrito) VALUES (1, 1, 'Asunción'), (2, 1, 'San Lorenzo'), (3, 2, 'Ciudad del Este');
INSERT INTO tb_TipoPagamento (cdTipoPagamento, dsTipoPagamento, idAtivo) VALUES (1, 'Efectivo', 1), (2, 'Transferencia bancaria', 1), (3, 'Depósito bancario', 1);
INSERT INTO tb_PedidoStatus (cdPedidoStatus, dsPedidoStatus) VALUES (1, 'Aguardando aprobación'), (2, 'Aprobado'), (3, 'Aprobado y facturado'), (4, 'Cancelado');
INSERT INTO tb_PromocaoRegra (id, nmPromocaoRegra, dsSiglaPromocaoRegra) VALUES
 (1, 'Todos los productos (cantidad x código)', 'POB'), (2, 'Alguno de los productos', 'POP'),
 (3, 'Valor del carrito entre mínimo y máximo', 'FVL'), (4, 'Puntos del carrito entre mínimo y máximo', 'FPT'),
 (5, 'Valor mínimo del carrito', 'CVL'), (6, 'Puntos mínimos del carrito', 'CPT'), (7, 'Cantidad de una línea', 'LIN');

-- Category tree of three levels.
INSERT INTO tb_Categoria (cdCategoria, cdCategoriaMae, nrOrdem, nmCategoria, idStatus) VALUES
 (1, NULL, 1, 'Cuidado Personal', 1), (2, 1, 1, 'Cabello', 1), (3, 2, 1, 'Shampoo', 1), (4, 2, 2, 'Acondicionador', 1),
 (5, 1, 2, 'Piel', 1), (6, NULL, 2, 'Perfumería', 1), (7, 6, 1, 'Colonias', 0);
INSERT INTO tb_LinhaProduto (cdLinhaProduto, dsLinhaProduto, dsImagem, idStatus) VALUES
 (1, 'Línea Capilar', 'linha-capilar.jpg', 1), (2, 'Línea Facial', 'linha-facial.jpg', 1), (3, 'Línea Antigua', 'linha-antigua.jpg', 0);

INSERT INTO tb_Produto (cdProduto, cdLinhaProduto, nrCodigoBarra, nmProduto, dsProduto, idTipo, idKit, dsImagem, idStatus, nrPeso, idCadernoPadrao, cdCategoria, vlPrecoInicial, vlPrecoDistribuidor, qtPontos, dsIDRelacionados, dtInicioLancamento, dtTerminoLancamento, dtInicioEspecial, dtTerminoEspecial, dtInicioMaisVendidos, dtTerminoMaisVendidos, idSugestaoAtivacao) VALUES
 ('P001', 1, '7840000000011', 'Shampoo Nutritivo', 'Shampoo para cabello seco.', 1, 0, 'shampoo.jpg', 1, 0.3, 1, 3, 60000, 45000, 10, 'P002;P003', '2020-01-01 00:00:00', '2099-12-31 00:00:00', NULL, NULL, NULL, NULL, 0),
 ('P002', 1, '7840000000028', 'Acondicionador Reparador', 'Acondicionador para cabello dañado.', 1, 0, 'acondicionador.jpg', 1, 0.3, 1, 4, 65000, 48000, 12, 'P001', NULL, NULL, NULL, NULL, '2020-01-01 00:00:00', '2099-12-31 00:00:00', 0),
 ('P003', 2, '7840000000035', 'Crema Facial Hidratante', 'Crema de uso diario.', 1, 0, 'crema.jpg', 1, 0.1, 1, 5, 90000, 70000, 15, NULL, NULL, NULL, '2020-01-01 00:00:00', '2099-12-31 00:00:00', NULL, NULL, 0),
 ('P004', NULL, '7840000000042', 'Perfume Floral', 'Perfume de 100 ml.', 1, 0, 'perfume.jpg', 1, 0.2, 1, 6, 150000, 110000, 25, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0),
 ('KIT01', 1, '7840000000059', 'Kit Capilar', 'Shampoo y acondicionador.', 2, 1, 'kit-capilar.jpg', 1, 0.6, 1, 2, 110000, 85000, 20, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0),
 ('ATV01', NULL, '7840000000066', 'Kit de Activación', 'Kit sugerido para la activación.', 1, 0, 'kit-activacion.jpg', 1, 1.0, 1, 1, 100000, 80000, 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 1),
 ('SRV01', NULL, NULL, 'Servicio de Activación', 'Alta como distribuidor.', 3, 0, 'servicio.jpg', 1, 0, 1, NULL, 50000, 50000, 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0);
INSERT INTO tb_ProdutoKitItem (cdKit, cdItem, nrQuantidade, vlPrecoInicial, vlPrecoDistribuidor) VALUES ('KIT01', 'P001', 1, 55000, 42000), ('KIT01', 'P002', 1, 55000, 43000);
INSERT INTO tb_ProdutoInfo (cdProduto, nmInfo, dsInfo, nrOrdem, idStatus) VALUES ('P001', 'Modo de uso', 'Aplicar sobre el cabello húmedo y enjuagar.', 1, 1), ('P001', 'Contenido', '300 ml', 2, 1);
INSERT INTO tb_ProdutoComentario (cdProduto, Nome, Email, Mensagem, nrIP, idStatus, dtCriacao) VALUES ('P001', 'Ana', 'ana@example.com', 'Me dejó el cabello muy suave.', '127.0.0.1', 1, '2026-01-10 10:00:00');
INSERT INTO tb_Estoque (cdProduto, qtFisico, qtSeguranca, qtReservada, qtAcessivel) VALUES
 ('P001', 120, 20, 0, 100), ('P002', 60, 10, 0, 50), ('P003', 5, 2, 0, 3), ('P004', 0, 0, 0, 0), ('ATV01', 10, 0, 0, 10), ('SRV01', 999, 0, 0, 999);

-- The current caderno, its items and prices (KIT01 is sold as a kit; P002 and P004 carry the
-- promotions of this caderno).
INSERT INTO tb_Caderno (cdCaderno, nmCaderno, dsImagem, dsLink, dtInicio, dtTermino, idStatus) VALUES (1, 'Pelvofen Manía 2026', 'caderno-2026.jpg', '/Content/catalogo-2026.pdf', '2020-01-01 00:00:00', '2099-12-31 00:00:00', 1);
INSERT INTO tb_CadernoImagem (cdCaderno, nrOrdem, dsImagem) VALUES (1, 1, 'pagina-1.jpg'), (1, 2, 'pagina-2.jpg');
INSERT INTO tb_CadernoItem (cdCadernoItem, cdCaderno, cdKit, cdProduto, cdPromocao, nrQuantidade, cdItemKit, cdProdutoKit, vlPrecoInicial, vlPrecoDistribuidor, qtPontos, idOferta) VALUES
 (1, 1, NULL, 'P001', NULL, 1, NULL, NULL, 60000, 45000, 10, 0),
 (2, 1, NULL, 'P002', 1, 1, NULL, NULL, 65000, 48000, 12, 0),
 (3, 1, NULL, 'P003', NULL, 1, NULL, NULL, 90000, 70000, 15, 0),
 (4, 1, NULL, 'P004', 2, 1, NULL, NULL, 150000, 110000, 25, 0),
 (5, 1, 'KIT01', NULL, NULL, 1, NULL, NULL, 110000, 85000, 20, 0),
 (6, 1, NULL, NULL, NULL, 1, 'P001', 'KIT01', 55000, 42000, 0, 0),
 (7, 1, NULL, NULL, NULL, 1, 'P002', 'KIT01', 55000, 43000, 0, 0),
 (8, 1, NULL, 'ATV01', NULL, 1, NULL, NULL, 100000, 80000, 0, 0);

INSERT INTO tb_Banner (cdBanner, nmBanner, dsImagem, dtInicio, dtTermino, nrOrdem, dsLink, idStatus) VALUES
 (1, 'Nueva Línea Capilar', 'banner-capilar.jpg', '2020-01-01 00:00:00', '2099-12-31 00:00:00', 1, '/Linha/1/linea-capilar', 1),
 (2, 'Promociones del mes', 'banner-promocoes.jpg', '2020-01-01 00:00:00', '2099-12-31 00:00:00', 2, '/Promocoes', 1);
INSERT INTO tb_Magazine (cdMagazine, nmMagazine, dsImagem, dsLink, idStatus) VALUES (1, 'Revista Pelvofen', 'revista.jpg', '/Content/revista.pdf', 1);

-- Proposal (activation) with its service item.
INSERT INTO tb_Proposta (cdProposta, nmProposta, dsProposta, dsInfoProposta, dtInicio, dtFim, vlMinimo, idFreteGratis, idAtivo) VALUES
 (1, 'Activación Básica', 'Básica', 'Compra mínima de 200.000', '2020-01-01 00:00:00', '2099-12-31 00:00:00', 200000, 0, 1);
INSERT INTO tb_PropostaItem (cdProposta, cdProduto, qtProduto, idBrinde, vlProduto) VALUES (1, 'SRV01', 1, 0, 50000);

-- Customers: 1 distributor (sponsor, distribution centre 1), 2 consumer, 3 registered and not activated,
-- 5 an older consumer with no cédula.
INSERT INTO tb_Cliente (cdCliente, cdSexo, cdCentroDistribuicao, cdPatrocinador, cdTipoProposta, cdTipoCliente, nmPrimeiroNome, nmSobrenome, nmCliente, nrIdentidade, nrRUC, dtNascimento, nrFoneRes, nrFoneCom, nrFoneCel, dsEmail, idStatus, idMigrado, idEndCorr, idPendenteDocumento, dtAtualizado, dtCadastro, dtAtivacao) VALUES
 (1, 2, 1, 1, 1, 2, 'María', 'González', 'María González', '1234567', NULL, '1985-05-10 00:00:00', NULL, NULL, '0981000001', 'distribuidor@pelvofen.example', 1, 0, 0, 0, '2025-01-01 00:00:00', '2025-01-01 00:00:00', '2025-01-02 00:00:00'),
 (2, 1, 1, 1, NULL, 1, 'Carlos', 'Benítez', 'Carlos Benítez', '2345678', NULL, '1990-08-20 00:00:00', NULL, NULL, '0981000002', 'cliente@pelvofen.example', 1, 0, 0, 0, '2025-02-01 00:00:00', '2025-02-01 00:00:00', '2025-02-02 00:00:00'),
 (3, 1, 1, 1, NULL, 1, 'Lucía', 'Ramírez', 'Lucía Ramírez', '3456789', NULL, '1995-03-15 00:00:00', NULL, NULL, '0981000003', 'nuevo@pelvofen.example', 1, 0, 0, 0, '2026-01-01 00:00:00', '2026-01-01 00:00:00', NULL),
 (4, 1, 1, 1, NULL, 2, 'Jorge', 'Duarte', 'Jorge Duarte', '4567891', NULL, '1988-11-30 00:00:00', NULL, NULL, '0981000004', 'activacion@pelvofen.example', 1, 0, 0, 0, '2026-02-01 00:00:00', '2026-02-01 00:00:00', '2026-02-02 00:00:00'),
 (5, 2, 1, 1, NULL, 1, 'Rosa', 'Vera', 'Rosa Vera', NULL, NULL, '1979-07-07 00:00:00', NULL, NULL, '0981000005', 'sincedula@correo.example', 1, 0, 0, 0, '2024-06-01 00:00:00', '2024-06-01 00:00:00', '2024-06-02 00:00:00');
INSERT INTO tb_Usuario (UserID, cdCliente, cdFuncionario, cdCentroDistribuicao, dsLogin, dsSenha, dsUsuario, idStatus, cdGrupoAcesso, dtAtivacaoEmail) VALUES
 (X'D4C3B2A1010000408000000000000001', 1, NULL, NULL, 'distribuidor@pelvofen.example', 'UFyE11BhtQ6l4WwBLImcKqVjnmA=', 'tiendamaria', 1, NULL, '2025-01-02 00:00:00'),
 (X'D4C3B2A1020000408000000000000002', 2, NULL, NULL, 'cliente@pelvofen.example', 'iKKjC3/pjF5MH3mKiRkQbo8jCC4=', NULL, 1, NULL, '2025-02-02 00:00:00'),
 (X'D4C3B2A1030000408000000000000003', 3, NULL, NULL, 'nuevo@pelvofen.example', '', NULL, 0, NULL, NULL),
 (X'D4C3B2A1040000408000000000000004', 4, NULL, NULL, 'activacion@pelvofen.example', 'm4rch1zH0UIDays8b5S+l4vwN8U=', 'tiendajorge', 1, NULL, '2026-02-02 00:00:00'),
 (X'D4C3B2A1050000408000000000000005', 5, NULL, NULL, 'sincedula@correo.example', '', NULL, 1, NULL, '2024-06-02 00:00:00');
INSERT INTO tb_CentroDistribuicao (cdCentroDistribuicao, cdCliente, nmCentroDistribuicao, nrFoneRes, nrFoneCom, nrFoneCel, dsEmail, idStatus) VALUES
 (1, 1, 'Centro de Distribución Asunción', NULL, 21600000, 981000001, 'centro.asuncion@pelvofen.example', 1),
 (2, 1, 'Centro de Distribución Ciudad del Este', NULL, 61500000, 983000001, 'centro.cde@pelvofen.example', 1);
INSERT INTO tb_Endereco (cdEndereco, cdDistrito, nmEndereco, dsEndereco, nmDistrito, nmDepartamento, nmRegiao, latitude, longitude, dtCadastro, cdCliente, cdCentroDistribuicao, idPrincipal, idEnderecoEntrega) VALUES
 (1, 1, 'Centro Asunción', 'Av. Mariscal López 1234', 'Asunción', 'Central', 'Gran Asunción', -25.2900, -57.5800, '2025-01-01 00:00:00', NULL, 1, 1, 0),
 (2, 3, 'Centro CDE', 'Av. San Blas 500', 'Ciudad del Este', 'Alto Paraná', 'Interior', -25.5097, -54.6111, '2025-01-01 00:00:00', NULL, 2, 1, 0),
 (3, 2, 'Casa', 'Calle España 321', 'San Lorenzo', 'Central', 'Gran Asunción', -25.3400, -57.5100, '2025-02-01 00:00:00', 2, NULL, 1, 1),
 (4, 1, 'Casa', 'Calle Palma 100', 'Asunción', 'Central', 'Gran Asunción', -25.2800, -57.6300, '2025-01-01 00:00:00', 1, NULL, 1, 1);

-- FAQ with a related question.
INSERT INTO tb_FaqCategoria (cdFaqCategoria, dsFaqCategoria) VALUES (1, 'Pedidos'), (2, 'Envíos');
INSERT INTO tb_Faq (cdFaq, dsPergunta, dsResposta, cdFaqCategoria, dtCadastro, userId) VALUES
 (1, '¿Cómo hago un pedido?', 'Agregue los productos al carrito y confirme la compra.', 1, '2025-01-01 00:00:00', X'09488EFC148F7C4C9B0CC06586764911'),
 (2, '¿Cuánto cuesta el envío?', 'Depende de la región; es gratis a partir de 300.000.', 2, '2025-01-01 00:00:00', X'09488EFC148F7C4C9B0CC06586764911'),
 (3, '¿Puedo retirar en un centro de distribución?', 'Sí, elija el centro al confirmar la compra.', 2, '2025-01-01 00:00:00', X'09488EFC148F7C4C9B0CC06586764911');
INSERT INTO tb_FaqRelacionamento (cdFaqA, cdFaqB) VALUES (1, 2), (2, 3);

-- Promotions of the current caderno: 1 gives a conditioner for two shampoos, 2 sells the
-- perfume cheaper on carts of at least 500.000.
INSERT INTO tb_PromocaoModelo (cdPromocaoModelo, nmPromocaoModelo, dsPromocaoModelo, dsFormula) VALUES (1, 'Valor mínimo', 'Carrito con valor mínimo', 'CVL(500000)');
INSERT INTO tb_Promocao (cdPromocao, nmPromocao, dsDescricao, idStatus, dsFormula, cdPromocaoModelo, dtInicio, dtTermino) VALUES
 (1, 'Lleve 2 shampoos y gane un acondicionador', 'Regalo por 2 Shampoo Nutritivo', 1, 'POB(2xP001)', NULL, '2020-01-01 00:00:00', '2099-12-31 00:00:00'),
 (2, 'Perfume con descuento', 'En compras desde 500.000', 1, NULL, 1, '2020-01-01 00:00:00', '2099-12-31 00:00:00');
INSERT INTO tb_PromocaoItem (cdPromocao, cdProduto, cdTipoItem, nrQuantidade, idBrinde, vlPrecoInicial, vlPrecoDistribuidor) VALUES
 (1, 'P002', 2, 1, 1, 0, 0), (2, 'P004', 1, 1, 0, 120000, 90000);
INSERT INTO tb_PromocaoTipoItem (cdTipoItem, nmTipoItem) VALUES (1, 'Producto en oferta'), (2, 'Regalo');
INSERT INTO tb_PromocaoTipoCliente (cdPromocao, cdTipoCliente) VALUES (1, 1), (1, 2), (2, 1), (2, 2);

-- An order of the consumer.
INSERT INTO tb_Pedido (cdPedido, cdCliente, cdTipoCliente, cdPedidoStatus, dtPedido, idTipoPedido, vlTotalEncargos, vlTotalItens, vlDesconto, vlTotalPedido, cdCaderno, UserId, dsHost) VALUES
 (1, 2, 1, 3, '2026-03-01 10:00:00', 2, 20000, 120000, 0, 140000, 1, X'D4C3B2A1020000408000000000000002', 'seed');
INSERT INTO tb_PedidoItem (cdPedido, cdProduto, qtItemSolicitado, vlPreco, qtItemAtendido, qtPontos, idBrinde, vlRateio, dtRegistro) VALUES (1, 'P001', 2, 60000, 2, 10, 0, 0, '2026-03-01 10:00:00');
INSERT INTO tb_PedidoPagamento (cdPedido, cdTipoPagamento, vlPagamento, dsObservacao, dtRegistro, idFormaPgCancelado, vlTaxa, idPago) VALUES (1, 2, 140000, '', '2026-03-01 10:00:00', 0, 0, 0);
