#!/usr/bin/env python3
"""Generates store A's database-first model (src/Data/Model/DBPelvofenParaguai.csdl/.ssdl/.msl)
and the tables of database/StoreA.schema.sql from the entity classes in src/Data.
Run from the repository root: python3 tools/gerar_modelo.py"""
import glob, os, re
from xml.sax.saxutils import escape

CSHARP = {'int': ('Int32', 'int', 'INTEGER'), 'string': ('String', 'nvarchar', 'TEXT'),
          'bool': ('Boolean', 'bit', 'BIT'), 'System.DateTime': ('DateTime', 'datetime', 'DATETIME'),
          'DateTime': ('DateTime', 'datetime', 'DATETIME'), 'System.Guid': ('Guid', 'uniqueidentifier', 'UNIQUEIDENTIFIER'),
          'decimal': ('Decimal', 'decimal', 'DECIMAL(18,4)'), 'double': ('Double', 'real', 'REAL'),
          'long': ('Int64', 'integer', 'BIGINT'), 'short': ('Int16', 'smallint', 'SMALLINT'),
          'byte': ('Byte', 'tinyint', 'TINYINT'), 'byte[]': ('Binary', 'blob', 'BLOB')}
NS, STORE, CONTAINER = 'DBPelvofenParaguaiModel', 'DBPelvofenParaguaiModel.Store', 'DBPelvofenParaguai'

# (principal, principal collection nav, dependent, dependent reference nav, FK column); the
# navigation properties that the code reads.
ASSOCIATIONS = [
    ('tb_Faq', 'tb_FaqRelacionamento', 'tb_FaqRelacionamento', 'tb_Faq', 'cdFaqA'),
    ('tb_Faq', 'tb_FaqRelacionamento1', 'tb_FaqRelacionamento', 'tb_Faq1', 'cdFaqB'),
    ('tb_LinhaProduto', 'tb_Produto', 'tb_Produto', 'tb_LinhaProduto', 'cdLinhaProduto'),
    ('tb_Produto', 'tb_ProdutoInfo', 'tb_ProdutoInfo', 'tb_Produto', 'cdProduto'),
    ('tb_Caderno', 'tb_CadernoImagem', 'tb_CadernoImagem', 'tb_Caderno', 'cdCaderno'),
    ('tb_Cliente', 'tb_Usuario', 'tb_Usuario', 'tb_Cliente', 'cdCliente'),
    ('tb_Proposta', 'tb_PropostaItem', 'tb_PropostaItem', 'tb_Proposta', 'cdProposta'),
]

FUNCTIONS = {
    'fnBuscaCategoriasInferioresVitrine': ('fnBuscaCategoriasInferioresVitrine_Result', True, [('cdCategoria', 'int')]),
    'fnBuscaCategoriasSuperioresVitrine': ('fnBuscaCategoriasSuperioresVitrine_Result', True, [('cdCategoria', 'int')]),
    'spBuscaCategoriasProduto': ('spBuscaCategoriasProduto_Result', False, [('separador', 'string'), ('nivel', 'int'), ('status', 'int')]),
}

PROP = re.compile(r'public\s+(virtual\s+)?([\w.<>\[\]]+)\s+(\w+)\s*\{\s*get;\s*set;\s*\}')

def props(path):
    out = []
    for virtual, tipo, nome in PROP.findall(open(path, encoding='utf-8-sig').read()):
        if virtual:
            continue
        nullable = tipo.startswith('Nullable<')
        base = tipo[9:-1] if nullable else tipo
        if base not in CSHARP:
            continue
        out.append((nome, base, nullable or base in ('string', 'byte[]')))
    return out

entities = {os.path.basename(p)[:-3]: props(p) for p in sorted(glob.glob('src/Data/tb_*.cs'))}
results = {r: props('src/Data/%s.cs' % r) for r, _, _ in FUNCTIONS.values()}

def csdl_prop(n, b, nul, key=False):
    ident = ' annotation:StoreGeneratedPattern="Identity"' if key and b == 'int' else ''
    return '<Property Name="%s" Type="%s" Nullable="%s"%s />' % (n, CSHARP[b][0], 'false' if (key or not nul) else 'true', ident)

def ssdl_prop(n, b, nul, key=False):
    ident = ' StoreGeneratedPattern="Identity"' if key and b == 'int' else ''
    return '<Property Name="%s" Type="%s" Nullable="%s"%s />' % (n, CSHARP[b][1], 'false' if (key or not nul) else 'true', ident)

c, s, m = [], [], []
c.append('<?xml version="1.0" encoding="utf-8"?>\n<Schema Namespace="%s" Alias="Self" annotation:UseStrongSpatialTypes="false" xmlns:annotation="http://schemas.microsoft.com/ado/2009/02/edm/annotation" xmlns="http://schemas.microsoft.com/ado/2009/11/edm">' % NS)
c.append('  <EntityContainer Name="%s" annotation:LazyLoadingEnabled="true">' % CONTAINER)
for e in entities:
    c.append('    <EntitySet Name="%s" EntityType="Self.%s" />' % (e, e))
for i, (pr, _, de, _, _) in enumerate(ASSOCIATIONS):
    c.append('    <AssociationSet Name="FK_%d_%s_%s" Association="Self.FK_%d_%s_%s"><End Role="%s" EntitySet="%s" /><End Role="%s" EntitySet="%s" /></AssociationSet>'
             % (i, de, pr, i, de, pr, 'P_' + pr, pr, 'D_' + de, de))
for fn, (res, comp, params) in FUNCTIONS.items():
    c.append('    <FunctionImport Name="%s"%s ReturnType="Collection(%s.%s)">' % (fn, ' IsComposable="true"' if comp else '', NS, res))
    for pn, pt in params:
        c.append('      <Parameter Name="%s" Mode="In" Type="%s" />' % (pn, CSHARP[pt][0]))
    c.append('    </FunctionImport>')
c.append('  </EntityContainer>')
for e, ps in entities.items():
    c.append('  <EntityType Name="%s">' % e)
    c.append('    <Key><PropertyRef Name="%s" /></Key>' % ps[0][0])
    for k, (n, b, nul) in enumerate(ps):
        c.append('    ' + csdl_prop(n, b, nul, k == 0))
    for i, (pr, pcol, de, dref, fk) in enumerate(ASSOCIATIONS):
        rel = 'Self.FK_%d_%s_%s' % (i, de, pr)
        if e == pr:
            c.append('    <NavigationProperty Name="%s" Relationship="%s" FromRole="P_%s" ToRole="D_%s" />' % (pcol, rel, pr, de))
        if e == de:
            c.append('    <NavigationProperty Name="%s" Relationship="%s" FromRole="D_%s" ToRole="P_%s" />' % (dref, rel, de, pr))
    c.append('  </EntityType>')
for i, (pr, _, de, _, fk) in enumerate(ASSOCIATIONS):
    nul = dict((n, nu) for n, _, nu in entities[de])[fk]
    c.append('  <Association Name="FK_%d_%s_%s">' % (i, de, pr))
    c.append('    <End Role="P_%s" Type="Self.%s" Multiplicity="%s" />' % (pr, pr, '0..1' if nul else '1'))
    c.append('    <End Role="D_%s" Type="Self.%s" Multiplicity="*" />' % (de, de))
    c.append('    <ReferentialConstraint><Principal Role="P_%s"><PropertyRef Name="%s" /></Principal><Dependent Role="D_%s"><PropertyRef Name="%s" /></Dependent></ReferentialConstraint>'
             % (pr, entities[pr][0][0], de, fk))
    c.append('  </Association>')
for r, ps in results.items():
    c.append('  <ComplexType Name="%s">' % r)
    for n, b, nul in ps:
        c.append('    <Property Name="%s" Type="%s" Nullable="true" />' % (n, CSHARP[b][0]))
    c.append('  </ComplexType>')
c.append('</Schema>')

s.append('<?xml version="1.0" encoding="utf-8"?>\n<Schema Namespace="%s" Provider="System.Data.SQLite.EF6" ProviderManifestToken="ISO8601" Alias="Self" xmlns:store="http://schemas.microsoft.com/ado/2007/12/edm/EntityStoreSchemaGenerator" xmlns:customannotation="http://schemas.microsoft.com/ado/2013/11/edm/customannotation" xmlns="http://schemas.microsoft.com/ado/2009/11/edm/ssdl">' % STORE)
for e, ps in entities.items():
    s.append('  <EntityType Name="%s">' % e)
    s.append('    <Key><PropertyRef Name="%s" /></Key>' % ps[0][0])
    for k, (n, b, nul) in enumerate(ps):
        s.append('    ' + ssdl_prop(n, b, nul, k == 0))
    s.append('  </EntityType>')
for fn, (res, comp, params) in FUNCTIONS.items():
    attrs = 'Aggregate="false" BuiltIn="false" NiladicFunction="false" IsComposable="%s" ParameterTypeSemantics="AllowImplicitConversion" Schema="dbo"' % ('true' if comp else 'false')
    s.append('  <Function Name="%s" %s>' % (fn, attrs))
    if not comp:
        # The provider runs no stored procedure; the T-SQL call goes to the stand-in's translator.
        s.append('    <CommandText>exec %s %s</CommandText>' % (fn, ', '.join('@' + pn for pn, _ in params)))
    for pn, pt in params:
        s.append('    <Parameter Name="%s" Type="%s" Mode="In" />' % (pn, CSHARP[pt][1]))
    if comp:
        s.append('    <ReturnType><CollectionType><RowType>')
        for n, b, nul in results[res]:
            s.append('      <Property Name="%s" Type="%s" Nullable="true" />' % (n, CSHARP[b][1]))
        s.append('    </RowType></CollectionType></ReturnType>')
    s.append('  </Function>')
s.append('  <EntityContainer Name="%sStoreContainer">' % NS)
for e in entities:
    s.append('    <EntitySet Name="%s" EntityType="Self.%s" Schema="dbo" store:Type="Tables" />' % (e, e))
s.append('  </EntityContainer>')
s.append('</Schema>')

m.append('<?xml version="1.0" encoding="utf-8"?>\n<Mapping Space="C-S" xmlns="http://schemas.microsoft.com/ado/2009/11/mapping/cs">')
m.append('  <EntityContainerMapping StorageEntityContainer="%sStoreContainer" CdmEntityContainer="%s">' % (NS, CONTAINER))
for e, ps in entities.items():
    m.append('    <EntitySetMapping Name="%s"><EntityTypeMapping TypeName="%s.%s"><MappingFragment StoreEntitySet="%s">' % (e, NS, e, e))
    for n, b, nul in ps:
        m.append('      <ScalarProperty Name="%s" ColumnName="%s" />' % (n, n))
    m.append('    </MappingFragment></EntityTypeMapping></EntitySetMapping>')
for fn, (res, comp, params) in FUNCTIONS.items():
    m.append('    <FunctionImportMapping FunctionImportName="%s" FunctionName="%s.%s"><ResultMapping><ComplexTypeMapping TypeName="%s.%s">' % (fn, STORE, fn, NS, res))
    for n, b, nul in results[res]:
        m.append('      <ScalarProperty Name="%s" ColumnName="%s" />' % (n, n))
    m.append('    </ComplexTypeMapping></ResultMapping></FunctionImportMapping>')
m.append('  </EntityContainerMapping>')
m.append('</Mapping>')

os.makedirs('src/Data/Model', exist_ok=True)
for ext, linhas in (('csdl', c), ('ssdl', s), ('msl', m)):
    open('src/Data/Model/DBPelvofenParaguai.' + ext, 'w').write('\n'.join(linhas) + '\n')

ddl = ['-- Store A tables, generated by tools/gerar_modelo.py from src/Data; database/StoreA.sql follows.']
for e, ps in entities.items():
    cols = []
    for k, (n, b, nul) in enumerate(ps):
        if k == 0:
            cols.append('    %s %s PRIMARY KEY%s' % (n, 'INTEGER' if b == 'int' else CSHARP[b][2], ' AUTOINCREMENT' if b == 'int' else ' NOT NULL'))
        else:
            cols.append('    %s %s%s' % (n, CSHARP[b][2], '' if nul else ' NOT NULL'))
    ddl.append('CREATE TABLE %s (\n%s\n);' % (e, ',\n'.join(cols)))
open('database/StoreA.schema.sql', 'w').write('\n'.join(ddl) + '\n')
