-- fp.db: the schema of the invoice database. Several inserts name no columns, so the column
-- orders below are the ones that FpManager binds. Dates are text "yyyy-MM-dd HH:mm:ss".

-- 系统参数
create table xtcs(csmc text, csz text);
insert into xtcs values('nsrsbh', '');
insert into xtcs values('orien', '');
insert into xtcs values('lock', '0');

-- 发票种类
create table dm_fp(fpdm text, fpmc text, fpxe text, kz1 text, kz2 text);

-- 品名
create table pm(pm text);

-- 发票库存
create table kcxx(fpdm text, fpqh text, fpzh text, fpkjh text, lrrq text, xgrq text, kz1 text, kz2 text);

-- 开票信息
create table kpxx(nsrsbh text, fpdm text, fphm text, fpzl text, gfdw text, ssqq text, ssqz text, kprq text,
    tbrq text, spmc text, fpje real, zf text, skr text, kpr text, hyfl text, bz text);

-- 农产品开票信息
create table kpxx_ncp(nsrsbh text, fpdm text, fphm text, fpzl text, gfdw_csr text, ssqq text, ssqz text,
    kprq text, tbrq text, spmc text, fpje real, zf text, skr text, kpr text, sfzh_sh text, dh text, dz text,
    jsje real, kcl real, se real, bz text);

-- 发票明细
create table fpmx(fpdm text, fphm text, spmc text, gg text, dw text, sl real, dj real, je real);

-- 已缴单
create table yjd_table(fpdm text, fprq text, fpfs integer, fpqh text, fpzh text, fpxse real, fpbz text);

-- 已缴单操作记录
create table yjd_log_table(tbr text, tbrq text, tkyf text, opflag text);
